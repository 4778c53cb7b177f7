// Stand-in for UnityEngine.AnimationCurve, Keyframe, WrapMode and Gradient with its keys (Unity
// engine): curves evaluated with Hermite tangents between keys, gradients blended between their keys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    /// <summary>
    /// Times before the first key always give the first key's value here, since this stub has no
    /// preWrapMode; Unity applies preWrapMode there.
    /// </summary>
    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;
        public float inTangent;
        public float outTangent;

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time;
            this.value = value;
            this.inTangent = inTangent;
            this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField]
        List<Keyframe> m_Keys = new List<Keyframe>();

        public AnimationCurve()
        {
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null)
            {
                foreach (Keyframe key in keys)
                {
                    AddKey(key);
                }
            }
        }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set
            {
                m_Keys.Clear();
                foreach (Keyframe key in value ?? new Keyframe[0])
                {
                    AddKey(key);
                }
            }
        }

        public int length => m_Keys.Count;

        public WrapMode postWrapMode { get; set; } = WrapMode.ClampForever;

        public int AddKey(Keyframe key)
        {
            if (m_Keys.Any(k => k.time == key.time))
            {
                return -1;
            }
            int index = m_Keys.FindIndex(k => k.time > key.time);
            if (index < 0)
            {
                index = m_Keys.Count;
            }
            m_Keys.Insert(index, key);
            return index;
        }

        public float Evaluate(float time)
        {
            int count = m_Keys.Count;
            if (count == 0)
            {
                return 0f;
            }
            Keyframe first = m_Keys[0], last = m_Keys[count - 1];
            if (count == 1)
            {
                return first.value;
            }
            float span = last.time - first.time;
            if (span > 0f && time > last.time)
            {
                if (postWrapMode == WrapMode.Loop)
                {
                    time = first.time + Mathf.Repeat(time - first.time, span);
                }
                else if (postWrapMode == WrapMode.PingPong)
                {
                    time = first.time + Mathf.PingPong(time - first.time, span);
                }
            }
            if (time <= first.time)
            {
                return first.value;
            }
            if (time >= last.time)
            {
                return last.value;
            }
            int i = 1;
            while (m_Keys[i].time < time)
            {
                i++;
            }
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            float t = (time - k0.time) / dt;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent))
            {
                return k0.value;
            }
            float t2 = t * t, t3 = t2 * t;
            return (2f * t3 - 3f * t2 + 1f) * k0.value + (t3 - 2f * t2 + t) * dt * k0.outTangent
                + (-2f * t3 + 3f * t2) * k1.value + (t3 - t2) * dt * k1.inTangent;
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd == timeStart ? 0f : (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd) => new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => new AnimationCurve(new Keyframe(timeStart, value, 0f, 0f), new Keyframe(timeEnd, value, 0f, 0f));
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField]
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField]
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public Color Evaluate(float time)
        {
            Color c = Blend(m_ColorKeys, k => k.time, k => k.color, time, Color.Lerp, Color.white);
            c.a = Blend(m_AlphaKeys, k => k.time, k => k.alpha, time, Mathf.Lerp, 1f);
            return c;
        }

        static T Blend<K, T>(K[] keys, Func<K, float> timeOf, Func<K, T> valueOf, float time, Func<T, T, float, T> lerp, T fallback)
        {
            if (keys == null || keys.Length == 0)
            {
                return fallback;
            }
            if (time <= timeOf(keys[0]))
            {
                return valueOf(keys[0]);
            }
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= timeOf(keys[i]))
                {
                    float t0 = timeOf(keys[i - 1]), t1 = timeOf(keys[i]);
                    return lerp(valueOf(keys[i - 1]), valueOf(keys[i]), t1 > t0 ? (time - t0) / (t1 - t0) : 1f);
                }
            }
            return valueOf(keys[keys.Length - 1]);
        }
    }
}
