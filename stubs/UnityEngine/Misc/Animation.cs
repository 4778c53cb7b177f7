// Stand-in for UnityEngine.Animation, AnimationClip, AnimationState and their enums (Unity engine):
// the legacy player keeps its clips and a state per clip whose time runs while it plays.
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum PlayMode
    {
        StopSameLayer = 0,
        StopAll = 4
    }

    public enum AnimationCullingType
    {
        AlwaysAnimate = 0,
        BasedOnRenderers = 1
    }

    public class AnimationClip : Object
    {
        // The host gives a clip its length; there are no curves to measure.
        public float length { get; set; } = 1f;

        public WrapMode wrapMode { get; set; }

        public bool legacy { get; set; }
    }

    public class AnimationState
    {
        internal AnimationClip m_Clip;
        internal string m_Name;
        internal bool m_Playing;

        public float time { get; set; }

        public float speed { get; set; } = 1f;

        public float length => m_Clip != null ? m_Clip.length : 0f;
    }

    public class Animation : Behaviour, IEnumerable
    {
        static readonly List<Animation> s_Active = new List<Animation>();
        readonly List<AnimationState> m_States = new List<AnimationState>();
        AnimationClip m_Clip;

        static Animation()
        {
            EngineHost.FrameEnded += () =>
            {
                s_Active.RemoveAll(a => a == null);
                foreach (Animation a in s_Active.ToList())
                {
                    a.Step(Time.deltaTime);
                }
            };
            EngineHost.Reseted += () => s_Active.Clear();
        }

        public AnimationClip clip
        {
            get => m_Clip;
            set
            {
                m_Clip = value;
                if (value != null && this[value.name] == null)
                {
                    AddClip(value, value.name);
                }
            }
        }

        public bool playAutomatically { get; set; } = true;

        /// <summary>
        /// Stored only: Step advances playing states whatever this holds, whereas Unity's
        /// BasedOnRenderers stops animating while no renderer is visible.
        /// </summary>
        public AnimationCullingType cullingType { get; set; }

        public bool isPlaying => m_States.Any(s => s.m_Playing);

        public bool IsPlaying(string name) => this[name]?.m_Playing ?? false;

        public AnimationClip GetClip(string name) => this[name]?.m_Clip;

        public AnimationState this[string name] => m_States.FirstOrDefault(s => s.m_Name == name);

        public int GetClipCount() => m_States.Count;

        public void AddClip(AnimationClip clip, string newName)
        {
            m_States.RemoveAll(s => s.m_Name == newName);
            m_States.Add(new AnimationState { m_Clip = clip, m_Name = newName });
        }

        public bool Play() => Play(PlayMode.StopSameLayer);

        public bool Play(PlayMode mode) => m_Clip != null && Play(m_Clip.name, mode);

        public bool Play(string animation, PlayMode mode = PlayMode.StopSameLayer)
        {
            AnimationState state = this[animation];
            if (state == null)
            {
                return false;
            }
            // Stop rewinds every state, the named one included, so replaying a clip that is
            // already playing starts it over, while Unity leaves such a clip at its time; the mode
            // argument is never read.
            Stop();
            state.m_Playing = true;
            return true;
        }

        public void Stop()
        {
            foreach (AnimationState state in m_States)
            {
                state.m_Playing = false;
                state.time = 0f;
            }
        }

        public IEnumerator GetEnumerator() => m_States.ToList().GetEnumerator();

        internal override void OnBecameActive()
        {
            s_Active.Add(this);
            if (playAutomatically && m_Clip != null)
            {
                Play();
            }
        }

        internal override void OnBecameInactive()
        {
            s_Active.Remove(this);
            Stop();
        }

        void Step(float deltaTime)
        {
            foreach (AnimationState state in m_States.Where(s => s.m_Playing))
            {
                state.time += deltaTime * state.speed;
                WrapMode wrap = state.m_Clip.wrapMode;
                if (state.time >= state.length && wrap != WrapMode.Loop && wrap != WrapMode.PingPong && wrap != WrapMode.ClampForever)
                {
                    state.m_Playing = false;
                    state.time = 0f;
                }
            }
        }
    }
}
