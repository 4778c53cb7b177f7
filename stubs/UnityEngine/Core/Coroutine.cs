// Stand-in for Unity's coroutines and yield instructions (Unity engine): a coroutine runs until its
// first yield when started, then is resumed by the frame loop at the point its yielded value names.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class YieldInstruction
    {
        // Instructions that wait on something of their own (an AsyncOperation) say so here.
        internal virtual bool KeepWaiting => false;
    }

    internal enum ResumePhase
    {
        Update,
        FixedUpdate,
        EndOfFrame
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal readonly MonoBehaviour m_Owner;
        internal readonly IEnumerator m_Root;
        internal string m_MethodName;
        readonly Stack<IEnumerator> m_Stack = new Stack<IEnumerator>();
        internal bool m_Finished;
        internal ResumePhase m_Phase;
        int m_WaitFrame;
        float m_ResumeAt;
        Coroutine m_WaitFor;
        YieldInstruction m_WaitOn;

        internal Coroutine(MonoBehaviour owner, IEnumerator routine)
        {
            m_Owner = owner;
            m_Root = routine;
            m_Stack.Push(routine);
        }

        internal override bool KeepWaiting => !m_Finished;

        internal void Stop()
        {
            m_Finished = true;
            m_Owner.m_Coroutines.Remove(this);
        }

        internal bool Ready(ResumePhase phase)
        {
            if (m_Finished || phase != m_Phase)
            {
                return false;
            }
            if (m_WaitFor != null)
            {
                return !m_WaitFor.KeepWaiting;
            }
            if (m_WaitOn != null)
            {
                return !m_WaitOn.KeepWaiting;
            }
            return phase != ResumePhase.Update || (Time.frameCount > m_WaitFrame && Time.time >= m_ResumeAt);
        }

        internal void Advance()
        {
            m_WaitFor = null;
            m_WaitOn = null;
            while (!m_Finished)
            {
                if (m_Owner == null || m_Stack.Count == 0)
                {
                    Stop();
                    return;
                }
                IEnumerator top = m_Stack.Peek();
                bool moved;
                try
                {
                    moved = top.MoveNext();
                }
                catch (Exception e)
                {
                    Debug.LogException(e, m_Owner);
                    Stop();
                    return;
                }
                if (!moved)
                {
                    m_Stack.Pop();
                    continue;
                }
                object current = top.Current;
                m_Phase = ResumePhase.Update;
                m_WaitFrame = Time.frameCount;
                m_ResumeAt = 0f;
                switch (current)
                {
                    case IEnumerator nested:
                        m_Stack.Push(nested);
                        continue;
                    case Coroutine other:
                        if (other.m_Finished)
                        {
                            continue;
                        }
                        m_WaitFor = other;
                        m_WaitFrame = -1;
                        return;
                    case WaitForSeconds wait:
                        m_ResumeAt = Time.time + wait.m_Seconds;
                        return;
                    case WaitForFixedUpdate _:
                        m_Phase = ResumePhase.FixedUpdate;
                        return;
                    case WaitForEndOfFrame _:
                        m_Phase = ResumePhase.EndOfFrame;
                        return;
                    case YieldInstruction instruction when instruction.KeepWaiting:
                        m_WaitOn = instruction;
                        m_WaitFrame = -1;
                        return;
                    default:
                        return;
                }
            }
        }
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal readonly float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public sealed class WaitForFixedUpdate : YieldInstruction
    {
    }

    public sealed class WaitForEndOfFrame : YieldInstruction
    {
    }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }

        public object Current => null;

        public bool MoveNext() => keepWaiting;

        public virtual void Reset()
        {
        }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float m_WaitUntil = -1f;

        public WaitForSecondsRealtime(float time)
        {
            waitTime = time;
        }

        public float waitTime { get; set; }

        public override bool keepWaiting
        {
            get
            {
                if (m_WaitUntil < 0f)
                {
                    m_WaitUntil = Time.realtimeSinceStartup + waitTime;
                }
                bool waiting = Time.realtimeSinceStartup < m_WaitUntil;
                if (!waiting)
                {
                    m_WaitUntil = -1f;
                }
                return waiting;
            }
        }

        public override void Reset()
        {
            m_WaitUntil = -1f;
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitUntil(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => !m_Predicate();
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> m_Predicate;

        public WaitWhile(Func<bool> predicate)
        {
            m_Predicate = predicate;
        }

        public override bool keepWaiting => m_Predicate();
    }
}
