// Stand-in for UnityEngine.ScriptableObject (Unity engine): data assets created in code, with their
// Awake and OnEnable called on creation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        internal static readonly List<ScriptableObject> s_Live = new List<ScriptableObject>();

        public static ScriptableObject CreateInstance(Type type)
        {
            var so = (ScriptableObject)Activator.CreateInstance(type, true);
            so.name = "";
            FillSerializedDefaults(so);
            s_Live.Add(so);
            Call(so, "Awake");
            Call(so, "OnEnable");
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        internal override void DestroyNow()
        {
            if (!m_Destroyed)
            {
                Call(this, "OnDisable");
                Call(this, "OnDestroy");
            }
            base.DestroyNow();
            s_Live.Remove(this);
        }

        static void Call(ScriptableObject so, string message)
        {
            for (Type t = so.GetType(); t != null && t != typeof(ScriptableObject); t = t.BaseType)
            {
                var method = t.GetMethod(message, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                if (method != null)
                {
                    try
                    {
                        method.Invoke(so, null);
                    }
                    catch (System.Reflection.TargetInvocationException e)
                    {
                        Debug.LogException(e.InnerException, so);
                    }
                    return;
                }
            }
        }
    }
}
