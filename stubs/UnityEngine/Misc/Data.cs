// Stand-in for UnityEngine.PlayerPrefs and JsonUtility (Unity engine): preferences kept in a file
// under Application.persistentDataPath; JSON over the fields Unity serializes (public or
// [SerializeField], not static, readonly or [NonSerialized]), written with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        class Store
        {
            public Dictionary<string, int> Ints = new Dictionary<string, int>();
            public Dictionary<string, float> Floats = new Dictionary<string, float>();
        }

        static Store s_Store;

        static PlayerPrefs()
        {
            EngineHost.Reseted += () => s_Store = null;
        }

        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Store Prefs
        {
            // Only Save writes the file here, and a reset drops unsaved values when the store is
            // read again; Unity also writes the prefs when the application quits.
            get
            {
                if (s_Store == null)
                {
                    s_Store = File.Exists(FilePath) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(FilePath)) ?? new Store() : new Store();
                }
                return s_Store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.Ints.TryGetValue(key, out int value) ? value : defaultValue;

        public static void SetInt(string key, int value) => Prefs.Ints[key] = value;

        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.Floats.TryGetValue(key, out float value) ? value : defaultValue;

        public static void SetFloat(string key, float value) => Prefs.Floats[key] = value;

        public static void Save() => File.WriteAllText(FilePath, JsonConvert.SerializeObject(Prefs));
    }

    public static class JsonUtility
    {
        class UnityFieldsResolver : DefaultContractResolver
        {
            protected override List<MemberInfo> GetSerializableMembers(Type objectType)
            {
                var members = new List<MemberInfo>();
                for (Type t = objectType; t != null && t != typeof(object); t = t.BaseType)
                {
                    // Fields of a UnityEngine.Object type are left out entirely here, while Unity
                    // writes them as instance IDs; a Dictionary field is written here as a JSON
                    // object, while Unity skips it.
                    members.InsertRange(0, t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                        .Where(f => (f.IsPublic || f.IsDefined(typeof(SerializeField))) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute))
                            && !typeof(Object).IsAssignableFrom(f.FieldType)));
                }
                return members;
            }

            protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
            {
                JsonProperty property = base.CreateProperty(member, memberSerialization);
                property.Readable = property.Writable = true;
                return property;
            }
        }

        static readonly JsonSerializerSettings s_Settings = new JsonSerializerSettings
        {
            ContractResolver = new UnityFieldsResolver(),
            ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
            ObjectCreationHandling = ObjectCreationHandling.Replace
        };

        public static string ToJson(object obj) => ToJson(obj, false);

        public static string ToJson(object obj, bool prettyPrint) => obj == null ? "" : JsonConvert.SerializeObject(obj, prettyPrint ? Formatting.Indented : Formatting.None, s_Settings);

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : JsonConvert.DeserializeObject<T>(json, s_Settings);
    }
}
