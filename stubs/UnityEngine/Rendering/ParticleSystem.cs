// Stand-in for UnityEngine.ParticleSystem (Unity engine): play state and module settings kept and
// handed back (modules write through to their system); no particles are simulated or drawn.
using System;

namespace UnityEngine
{
    public enum ParticleSystemCurveMode
    {
        Constant = 0,
        Curve = 1,
        TwoCurves = 2,
        TwoConstants = 3
    }

    public enum ParticleSystemGradientMode
    {
        Color = 0,
        Gradient = 1,
        TwoColors = 2,
        TwoGradients = 3,
        RandomColor = 4
    }

    public sealed class ParticleSystem : Component
    {
        internal MinMaxCurve m_StartSize = 1f;
        internal MinMaxGradient m_StartColor = Color.white;
        internal MinMaxCurve m_StartRotationZ = 0f;
        internal MinMaxCurve m_RateOverTime = 10f;
        internal float m_Radius = 1f;
        bool m_Playing;

        public bool isPlaying => m_Playing;

        public MainModule main => new MainModule(this);

        public EmissionModule emission => new EmissionModule(this);

        public ShapeModule shape => new ShapeModule(this);

        void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }

        public void Play(bool withChildren = true) => ForEach(withChildren, ps => ps.m_Playing = true);

        public void Stop(bool withChildren = true) => ForEach(withChildren, ps => ps.m_Playing = false);

        /// <summary>
        /// Only clears the playing flag; t and restart are ignored, whereas Unity advances the
        /// system by t and leaves it paused.
        /// </summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true) => ForEach(withChildren, ps => ps.m_Playing = false);

        /// <summary>
        /// Emits nothing, unlike Unity, which spawns count particles at once.
        /// </summary>
        public void Emit(int count)
        {
        }

        public struct MainModule
        {
            readonly ParticleSystem m_System;

            internal MainModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve startSize
            {
                get => m_System.m_StartSize;
                set => m_System.m_StartSize = value;
            }

            public MinMaxCurve startRotationZ
            {
                get => m_System.m_StartRotationZ;
                set => m_System.m_StartRotationZ = value;
            }

            public MinMaxGradient startColor
            {
                get => m_System.m_StartColor;
                set => m_System.m_StartColor = value;
            }
        }

        public struct EmissionModule
        {
            readonly ParticleSystem m_System;

            internal EmissionModule(ParticleSystem system)
            {
                m_System = system;
            }

            public MinMaxCurve rateOverTime
            {
                get => m_System.m_RateOverTime;
                set => m_System.m_RateOverTime = value;
            }

            public float rateOverTimeMultiplier
            {
                get => m_System.m_RateOverTime.constant;
                set => m_System.m_RateOverTime.constant = value;
            }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem m_System;

            internal ShapeModule(ParticleSystem system)
            {
                m_System = system;
            }

            public float radius
            {
                get => m_System.m_Radius;
                set => m_System.m_Radius = value;
            }
        }

        [Serializable]
        public struct MinMaxCurve
        {
            ParticleSystemCurveMode m_Mode;
            float m_ConstantMin, m_ConstantMax;

            public MinMaxCurve(float constant)
            {
                m_Mode = ParticleSystemCurveMode.Constant;
                m_ConstantMin = 0f;
                m_ConstantMax = constant;
            }

            public MinMaxCurve(float min, float max)
            {
                m_Mode = ParticleSystemCurveMode.TwoConstants;
                m_ConstantMin = min;
                m_ConstantMax = max;
            }

            public float constant
            {
                get => m_ConstantMax;
                set => m_ConstantMax = value;
            }

            public float constantMin
            {
                get => m_ConstantMin;
                set => m_ConstantMin = value;
            }

            public float constantMax
            {
                get => m_ConstantMax;
                set => m_ConstantMax = value;
            }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        [Serializable]
        public struct MinMaxGradient
        {
            ParticleSystemGradientMode m_Mode;
            Color m_Color;

            public MinMaxGradient(Color color)
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_Color = color;
            }

            public ParticleSystemGradientMode mode
            {
                get => m_Mode;
                set => m_Mode = value;
            }

            public Color color
            {
                get => m_Color;
                set => m_Color = value;
            }

            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
