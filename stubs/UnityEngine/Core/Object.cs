// Stand-in for UnityEngine.Object (Unity engine): names, instance ids, destruction at the end of the
// frame, the `== null` of a destroyed object, Instantiate that clones serialized fields, and the finds.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        static int s_NextId = 1;
        readonly int m_InstanceId = s_NextId++;
        string m_Name = "";
        internal bool m_Destroyed;

        // A component's name is its GameObject's.
        public string name
        {
            get => this is Component c && c.m_GameObject != null ? c.m_GameObject.name : m_Name;
            set
            {
                if (this is Component c && c.m_GameObject != null)
                {
                    c.m_GameObject.name = value;
                }
                else
                {
                    m_Name = value ?? "";
                }
            }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID() => m_InstanceId;

        public override int GetHashCode() => m_InstanceId;

        public override bool Equals(object other) => other is Object o ? this == o : other == null && !IsAlive(this);

        public override string ToString() => $"{name} ({GetType().FullName})";

        static bool IsAlive(Object o) => !ReferenceEquals(o, null) && !o.m_Destroyed;

        public static bool operator ==(Object x, Object y)
        {
            bool xAlive = IsAlive(x), yAlive = IsAlive(y);
            if (!xAlive || !yAlive)
            {
                return !xAlive && !yAlive;
            }
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y) => !(x == y);

        public static implicit operator bool(Object exists) => IsAlive(exists);

        // ---- destruction ----

        public static void Destroy(Object obj) => Destroy(obj, 0f);

        public static void Destroy(Object obj, float t)
        {
            if (!IsAlive(obj))
            {
                return;
            }
            EngineHost.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj) => DestroyImmediate(obj, false);

        /// <summary>
        /// The allowDestroyingAssets argument is ignored here, so an asset is destroyed like any
        /// other object, while Unity refuses to destroy an asset without it and logs an error.
        /// </summary>
        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (IsAlive(obj))
            {
                obj.DestroyNow();
            }
        }

        internal virtual void DestroyNow()
        {
            m_Destroyed = true;
        }

        public static void DontDestroyOnLoad(Object target)
        {
            // Here the root of the target's hierarchy is moved whatever the target's depth, while
            // Unity acts only on a root GameObject or a component on one, and for anything else it
            // logs a warning and does nothing.
            GameObject go = target as GameObject ?? (target as Component)?.gameObject;
            if (go != null)
            {
                go.transform.root.gameObject.MoveToScene(SceneManagement.SceneManager.DontDestroyOnLoadScene);
            }
        }

        // ---- finds ----

        public static T FindObjectOfType<T>() where T : Object => (T)FindObjectOfType(typeof(T), false);

        public static Object FindObjectOfType(Type type) => FindObjectOfType(type, false);

        public static Object FindObjectOfType(Type type, bool includeInactive) => FindObjectsOfType(type, includeInactive).FirstOrDefault();

        public static T[] FindObjectsOfType<T>() where T : Object => FindObjectsOfType(typeof(T), false).Cast<T>().ToArray();

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object => FindObjectsOfType(typeof(T), includeInactive).Cast<T>().ToArray();

        public static Object[] FindObjectsOfType(Type type) => FindObjectsOfType(type, false);

        public static Object[] FindObjectsOfType(Type type, bool includeInactive)
        {
            var found = new List<Object>();
            foreach (GameObject go in GameObject.AllObjects())
            {
                if (!includeInactive && !go.activeInHierarchy)
                {
                    continue;
                }
                if (type.IsInstanceOfType(go))
                {
                    found.Add(go);
                }
                foreach (Component c in go.m_Components)
                {
                    if (type.IsInstanceOfType(c) && (includeInactive || !(c is Behaviour b) || b.enabled))
                    {
                        found.Add(c);
                    }
                }
            }
            if (type.IsAssignableFrom(typeof(ScriptableObject)) || typeof(ScriptableObject).IsAssignableFrom(type))
            {
                found.AddRange(ScriptableObject.s_Live.Where(s => IsAlive(s) && type.IsInstanceOfType(s)));
            }
            return found.ToArray();
        }

        // ---- instantiation ----

        public static T Instantiate<T>(T original) where T : Object => (T)Clone(original, null, null, null, true);

        public static T Instantiate<T>(T original, Transform parent) where T : Object => (T)Clone(original, parent, null, null, false);

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object => (T)Clone(original, parent, null, null, worldPositionStays);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object => (T)Clone(original, null, position, rotation, true);

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object => (T)Clone(original, parent, position, rotation, true);

        static Object Clone(Object original, Transform parent, Vector3? position, Quaternion? rotation, bool worldPositionStays)
        {
            if (!IsAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
            if (original is ScriptableObject so)
            {
                var map = new Dictionary<object, object>();
                var copy = (ScriptableObject)ScriptableObject.CreateInstance(so.GetType());
                map[so] = copy;
                CopySerialized(so, copy, map);
                copy.name = so.name + "(Clone)";
                CallAfterDeserialize(copy);
                return copy;
            }
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                // Only GameObjects, components and ScriptableObjects can be cloned here, while
                // Unity's Instantiate also copies other kinds of Object.
                throw new ArgumentException("Cannot instantiate " + original.GetType().Name);
            }

            var objects = new Dictionary<object, object>();
            GameObject clone = CloneHierarchy(source, objects);
            foreach (var pair in objects.ToList())
            {
                if (pair.Key is Component from && !(from is Transform))
                {
                    CopySerialized(from, pair.Value, objects);
                }
            }
            clone.name = source.name + "(Clone)";
            Transform t = clone.transform;
            Vector3 worldPos = source.transform.position;
            Quaternion worldRot = source.transform.rotation;
            if (parent != null)
            {
                t.SetParent(parent, false);
                if (worldPositionStays && !position.HasValue)
                {
                    t.position = worldPos;
                    t.rotation = worldRot;
                }
            }
            if (position.HasValue)
            {
                t.position = position.Value;
            }
            if (rotation.HasValue)
            {
                t.rotation = rotation.Value;
            }
            // Only OnAfterDeserialize is called here, on the copies, while Unity also calls
            // OnBeforeSerialize on the source objects before it copies them.
            foreach (var value in objects.Values)
            {
                CallAfterDeserialize(value);
            }
            clone.MoveToScene(parent != null ? parent.gameObject.scene : SceneManagement.SceneManager.GetActiveScene());
            if (clone.activeInHierarchy)
            {
                clone.Activate();
            }
            return original is Component c ? (Object)objects[c] : clone;
        }

        static GameObject CloneHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var clone = new GameObject(source.name, source.activeSelf, true);
            map[source] = clone;
            clone.tag = source.tag;
            clone.layer = source.layer;
            Transform from = source.transform, to = from.GetType() == typeof(Transform) ? clone.transform : (Transform)clone.AttachComponent(from.GetType());
            map[from] = to;
            to.CopyLocal(from);
            CopySerialized(from, to, map);
            foreach (Component c in source.m_Components)
            {
                if (c is Transform)
                {
                    continue;
                }
                Component copy = clone.AttachComponent(c.GetType());
                if (c is Behaviour b)
                {
                    ((Behaviour)copy).m_Enabled = b.m_Enabled;
                }
                map[c] = copy;
            }
            foreach (Transform child in from.m_Children.ToList())
            {
                GameObject childClone = CloneHierarchy(child.gameObject, map);
                childClone.transform.SetParentRaw(to);
            }
            return clone;
        }

        static readonly HashSet<Type> s_EngineBases = new HashSet<Type> { typeof(Component), typeof(Behaviour), typeof(MonoBehaviour), typeof(Transform), typeof(ScriptableObject) };
        static readonly Dictionary<Type, FieldInfo[]> s_SerializedFields = new Dictionary<Type, FieldInfo[]>();

        internal static FieldInfo[] SerializedFields(Type type)
        {
            lock (s_SerializedFields)
            {
                if (!s_SerializedFields.TryGetValue(type, out FieldInfo[] fields))
                {
                    var list = new List<FieldInfo>();
                    for (Type t = type; t != null && t != typeof(object) && t != typeof(Object); t = t.BaseType)
                    {
                        foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                        {
                            // The engine's and plug-ins' own components keep their whole state, as Unity's native side does.
                            bool engineState = (t.Assembly == typeof(Object).Assembly || t.Assembly.GetName().Name == "Plugins") && !s_EngineBases.Contains(t) && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute));
                            bool odin = Array.Exists(f.GetCustomAttributes(false), a => a.GetType().Name == "OdinSerializeAttribute");
                            if (engineState || (!f.IsInitOnly && (!f.IsDefined(typeof(NonSerializedAttribute)) || odin) && !f.IsDefined(typeof(System.Runtime.CompilerServices.CompilerGeneratedAttribute))
                                && (odin || f.IsDefined(typeof(SerializeReference)) || ((f.IsPublic || f.IsDefined(typeof(SerializeField))) && IsSerializable(f.FieldType)))))
                            {
                                list.Add(f);
                            }
                        }
                    }
                    s_SerializedFields[type] = fields = list.ToArray();
                }
                return fields;
            }
        }

        // The field types Unity's serializer keeps: others stay as the new object's constructor left them.
        static bool IsSerializable(Type type)
        {
            if (typeof(Delegate).IsAssignableFrom(type))
            {
                return false;
            }
            if (type.IsArray)
            {
                return type.GetArrayRank() == 1 && !type.GetElementType().IsArray && IsSerializable(type.GetElementType());
            }
            // A list of lists, a list of arrays and an array of lists all count as serializable
            // here, while Unity does not serialize nested container types.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializable(type.GetGenericArguments()[0]);
            }
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || typeof(Object).IsAssignableFrom(type)
                || type.Assembly == typeof(Object).Assembly || (type.IsDefined(typeof(SerializableAttribute), false) && type.Assembly != typeof(object).Assembly);
        }

        internal static void CopySerialized(object from, object to, Dictionary<object, object> map)
        {
            foreach (FieldInfo f in SerializedFields(from.GetType()))
            {
                f.SetValue(to, CopyValue(f.GetValue(from), map));
            }
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            if (value == null)
            {
                return null;
            }
            if (value is Object uo)
            {
                return map.TryGetValue(uo, out object mapped) ? mapped : value;
            }
            Type type = value.GetType();
            if (type.IsPrimitive || type.IsEnum || value is string || value is Delegate)
            {
                return value;
            }
            // A plain object reached through several fields stays shared in the copy, and a cycle
            // resolves through the map, while Unity's serializer gives each field its own copy of
            // a custom class unless the field is marked SerializeReference.
            if (map.TryGetValue(value, out object seen))
            {
                return seen;
            }
            if (value is Events.UnityEventBase unityEvent)
            {
                return map[value] = unityEvent.CloneFor(o => !ReferenceEquals(o, null) && map.TryGetValue(o, out object m) ? (Object)m : o);
            }
            if (value is Array array)
            {
                Array copy = Array.CreateInstance(type.GetElementType(), array.Length);
                map[value] = copy;
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), map), i);
                }
                return copy;
            }
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
            {
                var copy = (IList)Activator.CreateInstance(type);
                map[value] = copy;
                foreach (object item in (IList)value)
                {
                    copy.Add(CopyValue(item, map));
                }
                return copy;
            }
            if (type.IsDefined(typeof(SerializableAttribute), false) && !type.IsValueType && type.Assembly != typeof(object).Assembly)
            {
                object copy = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
                map[value] = copy;
                CopySerialized(value, copy, map);
                return copy;
            }
            if (type.IsValueType && !type.IsPrimitive && type.Assembly != typeof(Object).Assembly && type.Assembly != typeof(object).Assembly)
            {
                object copy = value;
                CopySerialized(value, copy, map);
                return copy;
            }
            return value;
        }

        // What Unity's serializer does for a new script or asset: null strings, arrays, lists and
        // [Serializable] objects in serialized fields become empty ones, and [Serializable] values (structs,
        // objects made by field initializers) are filled inside in turn, to its depth limit, which also ends cycles.
        internal static void FillSerializedDefaults(object target, int depth = 0)
        {
            // Filling stops at a smaller nesting depth here than Unity's serializer depth limit of
            // ten.
            if (depth > 7)
            {
                return;
            }
            foreach (FieldInfo f in SerializedFields(target.GetType()))
            {
                object value = f.GetValue(target);
                Type type = f.FieldType;
                if (value == null && type == typeof(string))
                {
                    f.SetValue(target, "");
                }
                else if (value == null && type.IsArray && type.GetArrayRank() == 1)
                {
                    f.SetValue(target, Array.CreateInstance(type.GetElementType(), 0));
                }
                else if (value == null && type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>))
                {
                    f.SetValue(target, Activator.CreateInstance(type));
                }
                else if (!type.IsAbstract && !typeof(Object).IsAssignableFrom(type) && type.IsDefined(typeof(SerializableAttribute), false)
                    && type.Assembly != typeof(object).Assembly && !type.ContainsGenericParameters && !f.IsDefined(typeof(SerializeReference)))
                {
                    // A new object runs its parameterless constructor where it has one; a struct is filled boxed and written back.
                    value = value ?? (type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                        ? Activator.CreateInstance(type, true) : System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type));
                    FillSerializedDefaults(value, depth + 1);
                    f.SetValue(target, value);
                }
            }
        }

        internal static void CallAfterDeserialize(object value)
        {
            if (value is ISerializationCallbackReceiver receiver)
            {
                receiver.OnAfterDeserialize();
            }
        }
    }

    [Flags]
    public enum HideFlags
    {
        None = 0,
        HideInHierarchy = 1,
        HideInInspector = 2,
        DontSaveInEditor = 4,
        NotEditable = 8,
        DontSaveInBuild = 16,
        DontUnloadUnusedAsset = 32,
        DontSave = 52,
        HideAndDontSave = 61
    }

    public interface ISerializationCallbackReceiver
    {
        void OnBeforeSerialize();

        void OnAfterDeserialize();
    }
}
