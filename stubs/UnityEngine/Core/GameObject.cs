// Stand-in for UnityEngine.GameObject (Unity engine): active state, tags, layers, components, finds
// and messages, with the lifecycle calls Unity makes when objects become active or inactive.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }

    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_Components = new List<Component>();
        internal Transform m_Transform;
        internal bool m_ActiveSelf = true;
        internal Scene m_Scene;
        internal bool m_IsAsset;
        // Whether this object's activation has run since it last became active: it runs once, as in Unity.
        bool m_Activated;
        string m_Tag = "Untagged";

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name) : this(name, true, false)
        {
        }

        public GameObject(string name, params Type[] components) : this(name)
        {
            foreach (Type type in components)
            {
                AddComponent(type);
            }
        }

        internal GameObject(string name, bool active, bool detached)
        {
            this.name = name;
            m_ActiveSelf = active;
            m_Transform = (Transform)AttachComponent(typeof(Transform));
            if (!detached)
            {
                MoveToScene(SceneManager.GetActiveScene());
                m_Activated = active;
            }
        }

        public Transform transform => m_Transform;

        public GameObject gameObject => this;

        /// <summary>
        /// Any int is kept here, while Unity accepts only layers 0 to 31 and logs an error for any
        /// other value.
        /// </summary>
        public int layer { get; set; }

        public string tag
        {
            get => m_Tag;
            // Any string is kept here, including a tag that is not defined in the project, while
            // Unity throws a UnityException for such a tag.
            set => m_Tag = value ?? "Untagged";
        }

        public Scene scene => transform.root.gameObject.m_Scene;

        public bool activeSelf => m_ActiveSelf;

        public bool activeInHierarchy => !m_Destroyed && !m_IsAsset && m_ActiveSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy);

        public bool CompareTag(string tag) => m_Tag == tag;

        internal static IEnumerable<GameObject> AllObjects()
        {
            foreach (GameObject root in SceneManager.AllRoots().ToList())
            {
                foreach (GameObject go in root.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        internal IEnumerable<GameObject> SelfAndDescendants()
        {
            yield return this;
            foreach (Transform child in transform.m_Children.ToList())
            {
                foreach (GameObject go in child.gameObject.SelfAndDescendants())
                {
                    yield return go;
                }
            }
        }

        internal void MoveToScene(Scene target)
        {
            if (transform.parent != null)
            {
                return;
            }
            SceneManager.RemoveRoot(this);
            m_Scene = target;
            SceneManager.AddRoot(this);
        }

        public void SetActive(bool value)
        {
            if (m_ActiveSelf == value || m_Destroyed)
            {
                return;
            }
            bool parentActive = transform.parent == null || transform.parent.gameObject.activeInHierarchy;
            m_ActiveSelf = value;
            if (!parentActive)
            {
                return;
            }
            if (value)
            {
                Activate();
            }
            else
            {
                Deactivate();
            }
        }

        // Called when this object has just become active in the hierarchy: Awake then OnEnable, object by object.
        internal void Activate()
        {
            if (!activeInHierarchy || m_Activated)
            {
                return;
            }
            m_Activated = true;
            foreach (Component c in m_Components.ToList())
            {
                if (c is MonoBehaviour mb && !m_Destroyed && activeInHierarchy)
                {
                    mb.Wake();
                    if (mb.m_Enabled && activeInHierarchy)
                    {
                        mb.Enable();
                    }
                }
                else if (c is Behaviour b && b.m_Enabled)
                {
                    b.OnBecameActive();
                }
            }
            foreach (Transform child in transform.m_Children.ToList())
            {
                if (child.gameObject.m_ActiveSelf)
                {
                    child.gameObject.Activate();
                }
            }
        }

        internal void Deactivate()
        {
            m_Activated = false;
            foreach (Component c in m_Components.ToList())
            {
                if (c is MonoBehaviour mb)
                {
                    mb.StopAllCoroutines();
                    if (mb.m_Enabled && mb.m_Awoken)
                    {
                        mb.Disable();
                    }
                }
                else if (c is Behaviour b && b.m_Enabled)
                {
                    b.OnBecameInactive();
                }
            }
            // every child still awake, also one switched off while this object was being switched off
            foreach (Transform child in transform.m_Children.ToList())
            {
                if (child.gameObject.m_Activated)
                {
                    child.gameObject.Deactivate();
                }
            }
        }

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            if (activeInHierarchy)
            {
                Deactivate();
            }
            foreach (Transform child in transform.m_Children.ToList())
            {
                child.gameObject.DestroyNow();
            }
            foreach (Component c in m_Components.ToList())
            {
                if (c is MonoBehaviour mb && mb.m_Awoken)
                {
                    mb.Call("OnDestroy");
                }
                c.m_Destroyed = true;
            }
            m_Destroyed = true;
            if (transform.parent != null)
            {
                transform.parent.m_Children.Remove(transform);
            }
            else
            {
                SceneManager.RemoveRoot(this);
            }
        }

        // ---- components ----

        internal Component AttachComponent(Type type)
        {
            var component = (Component)Activator.CreateInstance(type, true);
            component.m_GameObject = this;
            FillSerializedDefaults(component);
            if (component is Transform t && m_Transform != null)
            {
                t.CopyLocal(m_Transform);
                t.m_Parent = m_Transform.m_Parent;
                t.m_Children.AddRange(m_Transform.m_Children);
                foreach (Transform child in t.m_Children)
                {
                    child.m_Parent = t;
                }
                if (t.m_Parent != null)
                {
                    int index = t.m_Parent.m_Children.IndexOf(m_Transform);
                    t.m_Parent.m_Children[index] = t;
                }
                m_Components[m_Components.IndexOf(m_Transform)] = t;
                m_Transform.m_Destroyed = true;
                m_Transform = t;
                return t;
            }
            m_Components.Add(component);
            return component;
        }

        public Component AddComponent(Type componentType)
        {
            foreach (RequireComponent require in componentType.GetCustomAttributes<RequireComponent>(true))
            {
                foreach (Type needed in new[] { require.m_Type0, require.m_Type1, require.m_Type2 })
                {
                    if (needed != null && GetComponent(needed) == null)
                    {
                        AddComponent(needed);
                    }
                }
            }
            if (typeof(Transform).IsAssignableFrom(componentType) && m_Transform != null && componentType.IsInstanceOfType(m_Transform))
            {
                return m_Transform;
            }
            Component component = AttachComponent(componentType);
            if (activeInHierarchy)
            {
                if (component is MonoBehaviour mb)
                {
                    mb.Wake();
                    if (mb.m_Enabled && activeInHierarchy)
                    {
                        mb.Enable();
                    }
                }
                else if (component is Behaviour b)
                {
                    b.OnBecameActive();
                }
            }
            return component;
        }

        public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

        internal void RemoveComponent(Component component)
        {
            m_Components.RemoveAll(c => ReferenceEquals(c, component));
        }

        public Component GetComponent(Type type) => m_Components.FirstOrDefault(c => type.IsInstanceOfType(c) && !c.m_Destroyed);

        public T GetComponent<T>() => (T)(object)GetComponent(typeof(T));

        public Component[] GetComponents(Type type) => m_Components.Where(c => type.IsInstanceOfType(c) && !c.m_Destroyed).ToArray();

        public T[] GetComponents<T>() => GetComponents(typeof(T)).Cast<T>().ToArray();

        public Component GetComponentInChildren(Type type, bool includeInactive) => GetComponentsInChildren(type, includeInactive).FirstOrDefault();

        public T GetComponentInChildren<T>() => GetComponentInChildren<T>(false);

        public T GetComponentInChildren<T>(bool includeInactive) => (T)(object)GetComponentInChildren(typeof(T), includeInactive);

        public Component[] GetComponentsInChildren(Type type, bool includeInactive)
        {
            var found = new List<Component>();
            CollectInChildren(type, includeInactive, found);
            return found.ToArray();
        }

        void CollectInChildren(Type type, bool includeInactive, List<Component> found)
        {
            // the object itself is always searched, its inactive children only with includeInactive
            found.AddRange(GetComponents(type));
            foreach (Transform child in transform.m_Children.ToList())
            {
                if (includeInactive || child.gameObject.activeInHierarchy)
                {
                    child.gameObject.CollectInChildren(type, includeInactive, found);
                }
            }
        }

        public T[] GetComponentsInChildren<T>() => GetComponentsInChildren<T>(false);

        public T[] GetComponentsInChildren<T>(bool includeInactive) => GetComponentsInChildren(typeof(T), includeInactive).Cast<T>().ToArray();

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results)
        {
            results.Clear();
            results.AddRange(GetComponentsInChildren<T>(includeInactive));
        }

        public Component GetComponentInParent(Type type, bool includeInactive) => GetComponentsInParent(type, includeInactive).FirstOrDefault();

        public T GetComponentInParent<T>() => GetComponentInParent<T>(false);

        public T GetComponentInParent<T>(bool includeInactive) => (T)(object)GetComponentInParent(typeof(T), includeInactive);

        public Component[] GetComponentsInParent(Type type, bool includeInactive = false)
        {
            var found = new List<Component>();
            for (Transform t = transform; t != null; t = t.parent)
            {
                if (includeInactive || t.gameObject.activeInHierarchy)
                {
                    found.AddRange(t.gameObject.GetComponents(type));
                }
            }
            return found.ToArray();
        }

        // ---- finds ----

        public static GameObject Find(string name)
        {
            if (name.Contains("/"))
            {
                string trimmed = name.TrimStart('/');
                string first = trimmed.Split('/')[0];
                foreach (GameObject root in SceneManager.AllRoots().Where(r => r.name == first && r.activeInHierarchy))
                {
                    Transform found = trimmed == first ? root.transform : root.transform.Find(trimmed.Substring(first.Length + 1));
                    if (found != null && found.gameObject.activeInHierarchy)
                    {
                        return found.gameObject;
                    }
                }
                return null;
            }
            return AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.name == name);
        }

        /// <summary>
        /// A tag that is not defined gives null here, and an empty array from
        /// FindGameObjectsWithTag, while Unity throws a UnityException for it.
        /// </summary>
        public static GameObject FindGameObjectWithTag(string tag) => AllObjects().FirstOrDefault(go => go.activeInHierarchy && go.m_Tag == tag);

        public static GameObject[] FindGameObjectsWithTag(string tag) => AllObjects().Where(go => go.activeInHierarchy && go.m_Tag == tag).ToArray();
    }
}
