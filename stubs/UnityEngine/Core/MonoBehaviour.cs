// Stand-in for UnityEngine.MonoBehaviour (Unity engine): the script lifecycle messages, called by
// reflection on whatever a script declares, coroutines, and Invoke/InvokeRepeating.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class MonoBehaviour : Behaviour
    {
        internal bool m_Awoken;
        internal bool m_Started;
        internal readonly List<Coroutine> m_Coroutines = new List<Coroutine>();

        public static void print(object message) => Debug.Log(message);

        // ---- lifecycle ----

        internal void Wake()
        {
            if (m_Awoken)
            {
                return;
            }
            m_Awoken = true;
            Call("Awake");
        }

        internal void Enable()
        {
            EngineHost.Register(this);
            Call("OnEnable");
        }

        internal void Disable()
        {
            EngineHost.Unregister(this);
            Call("OnDisable");
        }

        static readonly Dictionary<(Type, string), MethodInfo> s_Methods = new Dictionary<(Type, string), MethodInfo>();

        internal static MethodInfo FindMethod(Type type, string name, int maxParameters = 0)
        {
            lock (s_Methods)
            {
                if (!s_Methods.TryGetValue((type, name + maxParameters), out MethodInfo method))
                {
                    for (Type t = type; t != null && method == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    {
                        method = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                            .Where(m => m.Name == name && m.GetParameters().Length <= maxParameters && !m.ContainsGenericParameters)
                            .OrderBy(m => m.GetParameters().Length)
                            .FirstOrDefault();
                    }
                    s_Methods[(type, name + maxParameters)] = method;
                }
                return method;
            }
        }

        internal void Call(string name, params object[] args)
        {
            MethodInfo method = FindMethod(GetType(), name, args.Length);
            if (method != null)
            {
                Run(method, args.Length == 0 ? null : args);
            }
        }

        internal bool CallMessage(string name, object value)
        {
            MethodInfo method = FindMethod(GetType(), name, 1);
            if (method == null)
            {
                return false;
            }
            Run(method, method.GetParameters().Length == 1 ? new[] { value } : null);
            return true;
        }

        void Run(MethodInfo method, object[] args)
        {
            try
            {
                object result = method.Invoke(this, args);
                // Any message whose method returns an IEnumerator is started here as a coroutine.
                // Unity does that only for messages such as Start, and reports an error when
                // Awake, Update or OnEnable is declared as a coroutine.
                if (result is IEnumerator routine)
                {
                    StartCoroutine(routine);
                }
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException ?? e, this);
            }
        }

        // ---- coroutines ----

        public Coroutine StartCoroutine(IEnumerator routine)
        {
            if (routine == null)
            {
                throw new NullReferenceException("routine is null");
            }
            if (!gameObject.activeInHierarchy)
            {
                Debug.LogError($"Coroutine couldn't be started because the game object '{name}' is inactive!");
                return null;
            }
            var coroutine = new Coroutine(this, routine);
            m_Coroutines.Add(coroutine);
            EngineHost.s_Coroutines.Add(coroutine);
            coroutine.Advance();
            return coroutine;
        }

        public Coroutine StartCoroutine(string methodName) => StartCoroutine(methodName, null);

        public Coroutine StartCoroutine(string methodName, object value)
        {
            MethodInfo method = FindMethod(GetType(), methodName, 1);
            if (method == null)
            {
                Debug.LogError($"Coroutine '{methodName}' couldn't be started!");
                return null;
            }
            var routine = (IEnumerator)method.Invoke(this, method.GetParameters().Length == 1 ? new[] { value } : null);
            Coroutine coroutine = StartCoroutine(routine);
            if (coroutine != null)
            {
                coroutine.m_MethodName = methodName;
            }
            return coroutine;
        }

        public void StopCoroutine(Coroutine routine)
        {
            routine?.Stop();
        }

        public void StopCoroutine(IEnumerator routine)
        {
            foreach (Coroutine c in m_Coroutines.ToList())
            {
                if (c.m_Root == routine)
                {
                    c.Stop();
                }
            }
        }

        public void StopCoroutine(string methodName)
        {
            foreach (Coroutine c in m_Coroutines.ToList())
            {
                if (c.m_MethodName == methodName)
                {
                    c.Stop();
                }
            }
        }

        public void StopAllCoroutines()
        {
            foreach (Coroutine c in m_Coroutines.ToList())
            {
                c.Stop();
            }
        }

        // ---- invokes ----

        public void Invoke(string methodName, float time) => EngineHost.AddInvoke(this, methodName, time, -1f);

        public void InvokeRepeating(string methodName, float time, float repeatRate) => EngineHost.AddInvoke(this, methodName, time, repeatRate);

        public void CancelInvoke() => EngineHost.s_Invokes.RemoveAll(i => i.Owner == this);

        public void CancelInvoke(string methodName) => EngineHost.s_Invokes.RemoveAll(i => i.Owner == this && i.Method == methodName);

        public bool IsInvoking(string methodName) => EngineHost.s_Invokes.Any(i => i.Owner == this && i.Method == methodName);
    }
}
