// Stand-in for UnityEngine.Animator, AnimatorStateInfo, RuntimeAnimatorController and
// StateMachineBehaviour (Unity engine): a small state machine that the host builds on a controller
// (states with their behaviours, transitions on parameters or exit time), stepped once a frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        internal float m_Time;
        internal float m_Length;

        /// <summary>
        /// Internal, so scripts see no normalized time or length on the info, which Unity exposes
        /// as the public normalizedTime and length.
        /// </summary>
        internal float NormalizedTime => m_Length > 0f ? m_Time / m_Length : 0f;
    }

    public class RuntimeAnimatorController : Object
    {
        internal class State
        {
            public string Name;
            public float Length;
            public StateMachineBehaviour[] Behaviours;
        }

        internal class Transition
        {
            public string From;
            public string To;
            public string Parameter;
            public bool Value;
            public float ExitTime;
        }

        internal readonly List<State> m_States = new List<State>();
        internal readonly List<Transition> m_Transitions = new List<Transition>();

        // Host part: the controller's states (the first added is the default one) and transitions.
        // A transition from null leaves any state; it fires when its parameter (a trigger, consumed,
        // or a bool equal to the value) is set, and, if exitTime >= 0, once that normalized time is reached.
        public void AddState(string name, float length, params StateMachineBehaviour[] behaviours)
        {
            m_States.Add(new State { Name = name, Length = length, Behaviours = behaviours ?? new StateMachineBehaviour[0] });
        }

        public void AddTransition(string from, string to, string parameter, bool value = true, float exitTime = -1f)
        {
            m_Transitions.Add(new Transition { From = from, To = to, Parameter = parameter, Value = value, ExitTime = exitTime });
        }
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }

        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
        }
    }

    public class Animator : Behaviour
    {
        static readonly List<Animator> s_Active = new List<Animator>();
        readonly Dictionary<string, bool> m_Bools = new Dictionary<string, bool>();
        readonly HashSet<string> m_Triggers = new HashSet<string>();
        RuntimeAnimatorController m_Controller;
        AnimatorStateInfo m_State;
        RuntimeAnimatorController.State m_Current;
        bool m_Entered;

        static Animator()
        {
            EngineHost.FrameEnded += () =>
            {
                s_Active.RemoveAll(a => a == null);
                foreach (Animator a in s_Active.ToList())
                {
                    if (a != null && a.isActiveAndEnabled)
                    {
                        a.Update(Time.deltaTime);
                    }
                }
            };
            EngineHost.Reseted += () => s_Active.Clear();
        }

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => m_Controller;
            set
            {
                m_Controller = value;
                m_Current = null;
                m_Entered = false;
                m_State = default;
            }
        }

        internal override void OnBecameActive()
        {
            if (!s_Active.Contains(this))
            {
                s_Active.Add(this);
            }
        }

        internal override void OnBecameInactive()
        {
            s_Active.Remove(this);
            if (!m_Destroyed)
            {
                runtimeAnimatorController = m_Controller;
                m_Triggers.Clear();
            }
        }

        /// <summary>
        /// Any name is accepted without a check, where Unity warns when the controller has no such
        /// parameter.
        /// </summary>
        public void SetTrigger(string name) => m_Triggers.Add(name);

        public void ResetTrigger(string name) => m_Triggers.Remove(name);

        public void SetBool(string name, bool value) => m_Bools[name] = value;

        public T[] GetBehaviours<T>() where T : StateMachineBehaviour => m_Controller == null ? new T[0] : m_Controller.m_States.SelectMany(s => s.Behaviours).OfType<T>().Distinct().ToArray();

        void Enter(string name)
        {
            if (m_Current != null && m_Entered)
            {
                foreach (StateMachineBehaviour b in m_Current.Behaviours)
                {
                    b.OnStateExit(this, m_State, 0);
                }
            }
            m_Current = m_Controller.m_States.FirstOrDefault(s => s.Name == name);
            m_State = new AnimatorStateInfo { m_Length = m_Current?.Length ?? 1f };
            m_Entered = true;
            if (m_Current != null)
            {
                foreach (StateMachineBehaviour b in m_Current.Behaviours)
                {
                    b.OnStateEnter(this, m_State, 0);
                }
            }
        }

        // Advances the current state by the given seconds, then takes the first transition whose
        // conditions hold.
        public void Update(float deltaTime)
        {
            if (!m_Entered && m_Controller != null && m_Controller.m_States.Count > 0)
            {
                Enter(m_Controller.m_States[0].Name);
            }
            m_State.m_Time += deltaTime;
            if (m_Current != null)
            {
                foreach (StateMachineBehaviour b in m_Current.Behaviours)
                {
                    b.OnStateUpdate(this, m_State, 0);
                }
            }
            if (m_Controller == null)
            {
                return;
            }
            foreach (RuntimeAnimatorController.Transition t in m_Controller.m_Transitions)
            {
                if (t.From != null && (m_Current == null || t.From != m_Current.Name))
                {
                    continue;
                }
                if (t.ExitTime >= 0f && m_State.NormalizedTime < t.ExitTime)
                {
                    continue;
                }
                if (t.Parameter != null && !m_Triggers.Remove(t.Parameter) && !(m_Bools.TryGetValue(t.Parameter, out bool b) && b == t.Value))
                {
                    continue;
                }
                // The switch is immediate: the old state's exits and the new state's enters run in
                // this call, whereas Unity, for a transition with a duration, blends both states
                // and calls exit when the blend ends.
                Enter(t.To);
                return;
            }
        }
    }
}
