// Stand-in for UnityEngine.Component and Behaviour (Unity engine): the component's links to its
// GameObject, and the enabled flag with its OnEnable/OnDisable calls.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_GameObject;

        public GameObject gameObject => m_GameObject;

        public Transform transform => m_GameObject?.transform;

        /// <summary>
        /// Any string is compared as it stands here, while Unity logs an error when the tag is not
        /// defined in the project.
        /// </summary>
        public bool CompareTag(string tag) => gameObject.CompareTag(tag);

        internal override void DestroyNow()
        {
            if (m_Destroyed)
            {
                return;
            }
            // Here destroying a Transform destroys its whole GameObject, while Unity refuses to
            // destroy a Transform and logs an error that asks for the GameObject to be destroyed
            // instead.
            if (this is Transform)
            {
                gameObject.DestroyNow();
                return;
            }
            if (this is MonoBehaviour mb)
            {
                mb.StopAllCoroutines();
                if (mb.m_Enabled && mb.m_Awoken && gameObject.activeInHierarchy)
                {
                    mb.Disable();
                }
                if (mb.m_Awoken)
                {
                    mb.Call("OnDestroy");
                }
            }
            m_Destroyed = true;
            gameObject.RemoveComponent(this);
        }

        public T GetComponent<T>() => gameObject.GetComponent<T>();

        public T[] GetComponents<T>() => gameObject.GetComponents<T>();

        public T GetComponentInChildren<T>() => gameObject.GetComponentInChildren<T>();

        public T GetComponentInChildren<T>(bool includeInactive) => gameObject.GetComponentInChildren<T>(includeInactive);

        public T[] GetComponentsInChildren<T>() => gameObject.GetComponentsInChildren<T>();

        public T[] GetComponentsInChildren<T>(bool includeInactive) => gameObject.GetComponentsInChildren<T>(includeInactive);

        public void GetComponentsInChildren<T>(bool includeInactive, List<T> results) => gameObject.GetComponentsInChildren(includeInactive, results);

        public T GetComponentInParent<T>() => gameObject.GetComponentInParent<T>();
    }

    public class Behaviour : Component
    {
        internal bool m_Enabled = true;

        public bool enabled
        {
            get => m_Enabled;
            set
            {
                if (m_Enabled == value || m_Destroyed)
                {
                    return;
                }
                m_Enabled = value;
                if (gameObject == null || !gameObject.activeInHierarchy)
                {
                    return;
                }
                if (this is MonoBehaviour mb)
                {
                    if (value)
                    {
                        mb.Wake();
                        mb.Enable();
                    }
                    else if (mb.m_Awoken)
                    {
                        mb.Disable();
                    }
                }
                else if (value)
                {
                    OnBecameActive();
                }
                else
                {
                    OnBecameInactive();
                }
            }
        }

        public bool isActiveAndEnabled => m_Enabled && gameObject != null && gameObject.activeInHierarchy;

        // Engine components (not scripts) that react to being switched on or off override these.
        internal virtual void OnBecameActive()
        {
        }

        internal virtual void OnBecameInactive()
        {
        }
    }
}
