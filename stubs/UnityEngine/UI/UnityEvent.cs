// Stand-in for UnityEngine.Events.UnityEvent (Unity engine): listeners added in code plus the "persistent"
// ones a host sets up (what the inspector would hold), called persistent first, then runtime, in order.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine.Events
{
    [Serializable]
    public abstract class UnityEventBase
    {
        internal sealed class PersistentCall
        {
            public Object Target;
            public string MethodName;
            public object Argument;
            public bool HasArgument;
        }

        internal List<PersistentCall> m_Persistent = new List<PersistentCall>();
        internal List<Delegate> m_Runtime = new List<Delegate>();

        // Host entry point: what a persistent (inspector-set) call would be; `argument` is the static argument, if any.
        public void AddPersistentListener(Object target, string methodName)
        {
            m_Persistent.Add(new PersistentCall { Target = target, MethodName = methodName });
        }

        public void AddPersistentListener(Object target, string methodName, object argument)
        {
            m_Persistent.Add(new PersistentCall { Target = target, MethodName = methodName, Argument = argument, HasArgument = true });
        }

        public int GetPersistentEventCount() => m_Persistent.Count;

        internal void AddDelegate(Delegate d)
        {
            if (d != null)
            {
                m_Runtime.Add(d);
            }
        }

        internal void RemoveDelegate(Delegate d)
        {
            m_Runtime.RemoveAll(x => x.Equals(d));
        }

        internal void Fire(object[] args, Action<Delegate> call)
        {
            foreach (PersistentCall persistent in m_Persistent.ToList())
            {
                InvokePersistent(persistent, args);
            }
            foreach (Delegate d in m_Runtime.ToList())
            {
                call(d);
            }
        }

        static void InvokePersistent(PersistentCall call, object[] args)
        {
            if (!call.Target || string.IsNullOrEmpty(call.MethodName))
            {
                return;
            }
            // This stub picks the method by name and by the runtime types of the arguments,
            // falling back to any parameterless method of that name; Unity instead binds each
            // persistent call to the one signature saved with it.
            MethodInfo[] methods = call.Target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(m => m.Name == call.MethodName && !m.ContainsGenericParameters).ToArray();
            foreach (MethodInfo m in methods)
            {
                ParameterInfo[] ps = m.GetParameters();
                object[] use = call.HasArgument ? new[] { call.Argument } : args;
                if (ps.Length == use.Length && ps.Select((p, i) => use[i] == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(use[i])).All(ok => ok))
                {
                    Run(m, call.Target, use);
                    return;
                }
            }
            MethodInfo plain = methods.FirstOrDefault(m => m.GetParameters().Length == 0);
            if (plain != null)
            {
                Run(plain, call.Target, null);
                return;
            }
            Debug.LogError($"Persistent listener {call.Target.GetType().Name}.{call.MethodName} not found for these arguments");
        }

        static void Run(MethodInfo m, object target, object[] args)
        {
            try
            {
                m.Invoke(m.IsStatic ? null : target, args);
            }
            catch (TargetInvocationException e)
            {
                System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException ?? e).Throw();
            }
        }

        // Instantiate's copy: persistent calls kept with targets remapped into the clone, runtime listeners dropped.
        internal UnityEventBase CloneFor(Func<Object, Object> remap)
        {
            var copy = (UnityEventBase)MemberwiseClone();
            copy.m_Runtime = new List<Delegate>();
            copy.m_Persistent = m_Persistent.Select(c => new PersistentCall { Target = remap(c.Target), MethodName = c.MethodName, Argument = c.Argument is Object o ? remap(o) : c.Argument, HasArgument = c.HasArgument }).ToList();
            return copy;
        }
    }

    [Serializable]
    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => AddDelegate(call);

        public void RemoveListener(UnityAction call) => RemoveDelegate(call);

        public void Invoke() => Fire(Array.Empty<object>(), d => ((UnityAction)d)());
    }

    [Serializable]
    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0) => Fire(new object[] { arg0 }, d => ((UnityAction<T0>)d)(arg0));
    }

    [Serializable]
    public class UnityEvent<T0, T1> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1) => Fire(new object[] { arg0, arg1 }, d => ((UnityAction<T0, T1>)d)(arg0, arg1));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2) => Fire(new object[] { arg0, arg1, arg2 }, d => ((UnityAction<T0, T1, T2>)d)(arg0, arg1, arg2));
    }

    [Serializable]
    public class UnityEvent<T0, T1, T2, T3> : UnityEventBase
    {
        public void AddListener(UnityAction<T0, T1, T2, T3> call) => AddDelegate(call);

        public void RemoveListener(UnityAction<T0, T1, T2, T3> call) => RemoveDelegate(call);

        public void Invoke(T0 arg0, T1 arg1, T2 arg2, T3 arg3) => Fire(new object[] { arg0, arg1, arg2, arg3 }, d => ((UnityAction<T0, T1, T2, T3>)d)(arg0, arg1, arg2, arg3));
    }
}
