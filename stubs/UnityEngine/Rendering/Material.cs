// Stand-in for UnityEngine.Material, MaterialPropertyBlock and Shader (Unity engine): shader
// properties and keywords kept in dictionaries and handed back; nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
    internal sealed class PropertySheet
    {
        readonly Dictionary<int, object> m_Values = new Dictionary<int, object>();
        internal readonly HashSet<string> m_Keywords = new HashSet<string>();

        internal void Set(int id, object value) => m_Values[id] = value;

        internal T Get<T>(int id) => m_Values.TryGetValue(id, out object v) && v is T t ? t : default;

        internal bool Has(int id) => m_Values.ContainsKey(id);

        internal void Clear() => m_Values.Clear();

        internal void CopyFrom(PropertySheet other)
        {
            foreach (var pair in other.m_Values)
            {
                m_Values[pair.Key] = pair.Value;
            }
            m_Keywords.UnionWith(other.m_Keywords);
        }

        internal float GetFloat(int id) => m_Values.TryGetValue(id, out object v) ? v is int i ? i : v is float f ? f : 0f : 0f;
    }

    public class Material : Object
    {
        internal readonly PropertySheet m_Sheet = new PropertySheet();
        static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        public Material(Shader shader)
        {
            this.shader = shader;
            name = shader != null ? shader.name : "";
        }

        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            m_Sheet.CopyFrom(source.m_Sheet);
        }

        public Shader shader { get; set; }

        public Texture mainTexture
        {
            get => GetTexture(s_MainTex);
            set => SetTexture(s_MainTex, value);
        }

        public void SetFloat(string name, float value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => m_Sheet.Set(nameID, value);

        public float GetFloat(string name) => m_Sheet.GetFloat(Shader.PropertyToID(name));

        public void SetInt(string name, int value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetColor(string name, Color value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => m_Sheet.Set(nameID, value);

        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));

        public Color GetColor(int nameID) => m_Sheet.Has(nameID) ? m_Sheet.Get<Color>(nameID) : Color.white;

        public void SetVector(string name, Vector4 value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public Vector4 GetVector(string name) => m_Sheet.Get<Vector4>(Shader.PropertyToID(name));

        public void SetTexture(string name, Texture value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetTexture(int nameID, Texture value) => m_Sheet.Set(nameID, value);

        public Texture GetTexture(int nameID) => m_Sheet.Get<Texture>(nameID);

        public void EnableKeyword(string keyword) => m_Sheet.m_Keywords.Add(keyword);

        public void DisableKeyword(string keyword) => m_Sheet.m_Keywords.Remove(keyword);

        public void CopyPropertiesFromMaterial(Material mat) => m_Sheet.CopyFrom(mat.m_Sheet);

        public void SetTextureScale(string name, Vector2 value)
        {
            Vector4 st = TextureST(name);
            m_Sheet.Set(Shader.PropertyToID(name + "_ST"), new Vector4(value.x, value.y, st.z, st.w));
        }

        public Vector2 GetTextureScale(string name)
        {
            Vector4 st = TextureST(name);
            return new Vector2(st.x, st.y);
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            Vector4 st = TextureST(name);
            m_Sheet.Set(Shader.PropertyToID(name + "_ST"), new Vector4(st.x, st.y, value.x, value.y));
        }

        Vector4 TextureST(string name)
        {
            int id = Shader.PropertyToID(name + "_ST");
            return m_Sheet.Has(id) ? m_Sheet.Get<Vector4>(id) : new Vector4(1f, 1f, 0f, 0f);
        }

        /// <summary>
        /// Activates nothing and always reports success, whereas Unity makes the pass current for
        /// immediate drawing.
        /// </summary>
        public bool SetPass(int pass) => true;
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertySheet m_Sheet = new PropertySheet();

        public void SetFloat(string name, float value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetFloat(int nameID, float value) => m_Sheet.Set(nameID, value);

        public float GetFloat(string name) => m_Sheet.GetFloat(Shader.PropertyToID(name));

        public void SetInt(string name, int value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetColor(string name, Color value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetColor(int nameID, Color value) => m_Sheet.Set(nameID, value);

        public void SetVector(string name, Vector4 value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public void SetVector(int nameID, Vector4 value) => m_Sheet.Set(nameID, value);

        public Vector4 GetVector(string name) => m_Sheet.Get<Vector4>(Shader.PropertyToID(name));

        public void SetTexture(string name, Texture value) => m_Sheet.Set(Shader.PropertyToID(name), value);

        public Texture GetTexture(string name) => m_Sheet.Get<Texture>(Shader.PropertyToID(name));

        internal PropertySheet Sheet => m_Sheet;
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        static readonly PropertySheet s_Globals = new PropertySheet();

        static Shader()
        {
            // Global properties and keywords are wiped whenever EngineHost raises Reseted, while
            // property IDs and shaders made by Find are kept.
            EngineHost.Reseted += () =>
            {
                s_Globals.Clear();
                s_Globals.m_Keywords.Clear();
            };
        }

        public static int PropertyToID(string name)
        {
            lock (s_Ids)
            {
                if (!s_Ids.TryGetValue(name ?? "", out int id))
                {
                    s_Ids[name ?? ""] = id = s_Ids.Count + 1;
                }
                return id;
            }
        }

        public static Shader Find(string name)
        {
            // Any name gives a shader, made on first request and reused after that, whereas Unity
            // gives null for a name it cannot find.
            if (!s_Shaders.TryGetValue(name, out Shader shader))
            {
                s_Shaders[name] = shader = new Shader { name = name };
            }
            return shader;
        }

        public static void EnableKeyword(string keyword) => s_Globals.m_Keywords.Add(keyword);

        public static void DisableKeyword(string keyword) => s_Globals.m_Keywords.Remove(keyword);

        public static void SetGlobalFloat(string name, float value) => s_Globals.Set(PropertyToID(name), value);

        public static void SetGlobalFloat(int nameID, float value) => s_Globals.Set(nameID, value);

        public static float GetGlobalFloat(int nameID) => s_Globals.GetFloat(nameID);

        public static void SetGlobalInt(string name, int value) => s_Globals.Set(PropertyToID(name), value);

        public static void SetGlobalInt(int nameID, int value) => s_Globals.Set(nameID, value);

        public static void SetGlobalVector(string name, Vector4 value) => s_Globals.Set(PropertyToID(name), value);

        public static void SetGlobalVector(int nameID, Vector4 value) => s_Globals.Set(nameID, value);

        public static void SetGlobalTexture(string name, Texture value) => s_Globals.Set(PropertyToID(name), value);

        public static void SetGlobalTexture(int nameID, Texture value) => s_Globals.Set(nameID, value);
    }
}
