// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey, GradientMode, AnimationCurve and Keyframe.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend = 0,
        Fixed = 1,
        PerceptualBlend = 2,
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys;
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys;

        public GradientMode mode { get; set; }

        public Gradient()
        {
            EnsureKeys();
        }

        private void EnsureKeys()
        {
            if (m_ColorKeys == null || m_ColorKeys.Length == 0)
                m_ColorKeys = new[] { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
            if (m_AlphaKeys == null || m_AlphaKeys.Length == 0)
                m_AlphaKeys = new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };
        }

        public GradientColorKey[] colorKeys
        {
            get { EnsureKeys(); return (GradientColorKey[])m_ColorKeys.Clone(); }
            set => m_ColorKeys = SortColorKeys(value);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { EnsureKeys(); return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set => m_AlphaKeys = SortAlphaKeys(value);
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = SortColorKeys(colorKeys);
            m_AlphaKeys = SortAlphaKeys(alphaKeys);
        }

        private static GradientColorKey[] SortColorKeys(GradientColorKey[] keys)
        {
            if (keys == null || keys.Length == 0) return new[] { new GradientColorKey(Color.white, 0f) };
            var copy = (GradientColorKey[])keys.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].time = Mathf.Clamp01(copy[i].time);
            var sorted = new List<GradientColorKey>(copy);
            StableSort(sorted, (a, b) => a.time.CompareTo(b.time));
            return sorted.ToArray();
        }

        private static GradientAlphaKey[] SortAlphaKeys(GradientAlphaKey[] keys)
        {
            if (keys == null || keys.Length == 0) return new[] { new GradientAlphaKey(1f, 0f) };
            var copy = (GradientAlphaKey[])keys.Clone();
            for (int i = 0; i < copy.Length; i++) copy[i].time = Mathf.Clamp01(copy[i].time);
            var sorted = new List<GradientAlphaKey>(copy);
            StableSort(sorted, (a, b) => a.time.CompareTo(b.time));
            return sorted.ToArray();
        }

        private static void StableSort<T>(List<T> list, Comparison<T> cmp)
        {
            for (int i = 1; i < list.Count; i++)
            {
                T item = list[i];
                int j = i - 1;
                while (j >= 0 && cmp(list[j], item) > 0) { list[j + 1] = list[j]; j--; }
                list[j + 1] = item;
            }
        }

        public Color Evaluate(float time)
        {
            EnsureKeys();
            time = Mathf.Clamp01(time);
            Color c = EvaluateColor(time);
            c.a = EvaluateAlpha(time);
            return c;
        }

        private Color EvaluateColor(float t)
        {
            var keys = m_ColorKeys;
            if (t <= keys[0].time) return keys[0].color;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i].color;
                    float span = keys[i].time - keys[i - 1].time;
                    float f = span > 0f ? (t - keys[i - 1].time) / span : 1f;
                    return Color.LerpUnclamped(keys[i - 1].color, keys[i].color, f);
                }
            }
            return keys[keys.Length - 1].color;
        }

        private float EvaluateAlpha(float t)
        {
            var keys = m_AlphaKeys;
            if (t <= keys[0].time) return keys[0].alpha;
            for (int i = 1; i < keys.Length; i++)
            {
                if (t <= keys[i].time)
                {
                    if (mode == GradientMode.Fixed) return keys[i].alpha;
                    float span = keys[i].time - keys[i - 1].time;
                    float f = span > 0f ? (t - keys[i - 1].time) / span : 1f;
                    return Mathf.LerpUnclamped(keys[i - 1].alpha, keys[i].alpha, f);
                }
            }
            return keys[keys.Length - 1].alpha;
        }

        public bool Equals(Gradient other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            EnsureKeys();
            other.EnsureKeys();
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            return true;
        }

        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => base.GetHashCode();
    }

    [Serializable]
    public struct Keyframe
    {
        private float m_Time;
        private float m_Value;
        private float m_InTangent;
        private float m_OutTangent;
        private float m_InWeight;
        private float m_OutWeight;

        public Keyframe(float time, float value)
        {
            m_Time = time; m_Value = value; m_InTangent = 0f; m_OutTangent = 0f; m_InWeight = 1f / 3f; m_OutWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; m_InWeight = 1f / 3f; m_OutWeight = 1f / 3f;
        }

        public Keyframe(float time, float value, float inTangent, float outTangent, float inWeight, float outWeight)
        {
            m_Time = time; m_Value = value; m_InTangent = inTangent; m_OutTangent = outTangent; m_InWeight = inWeight; m_OutWeight = outWeight;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InTangent; set => m_InTangent = value; }
        public float outTangent { get => m_OutTangent; set => m_OutTangent = value; }
        public float inWeight { get => m_InWeight; set => m_InWeight = value; }
        public float outWeight { get => m_OutWeight; set => m_OutWeight = value; }
    }

    [Serializable]
    public class AnimationCurve : IEquatable<AnimationCurve>
    {
        private List<Keyframe> m_Keysfield = new List<Keyframe>();
        private List<Keyframe> m_Keys
        {
            get => m_Keysfield ?? (m_Keysfield = new List<Keyframe>());
            set => m_Keysfield = value;
        }

        public AnimationCurve(params Keyframe[] keys)
        {
            if (keys != null) SetKeys(keys);
        }

        public AnimationCurve() { }

        public Keyframe[] keys
        {
            get => m_Keys.ToArray();
            set => SetKeys(value);
        }

        private void SetKeys(Keyframe[] keys)
        {
            m_Keys = new List<Keyframe>(keys ?? new Keyframe[0]);
            for (int i = 1; i < m_Keys.Count; i++)
            {
                Keyframe item = m_Keys[i];
                int j = i - 1;
                while (j >= 0 && m_Keys[j].time > item.time) { m_Keys[j + 1] = m_Keys[j]; j--; }
                m_Keys[j + 1] = item;
            }
        }

        public Keyframe this[int index] => m_Keys[index];
        public int length => m_Keys.Count;

        public static AnimationCurve Constant(float timeStart, float timeEnd, float value) => Linear(timeStart, value, timeEnd, value);

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            float tangent = (valueEnd - valueStart) / (timeEnd - timeStart);
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0f));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            if (timeStart == timeEnd) return new AnimationCurve(new Keyframe(timeStart, valueStart));
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0f, 0f), new Keyframe(timeEnd, valueEnd, 0f, 0f));
        }

        public float Evaluate(float time)
        {
            int n = m_Keys.Count;
            if (n == 0) return 0f;
            if (n == 1 || time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[n - 1].time) return m_Keys[n - 1].value;
            int i = 1;
            while (i < n - 1 && m_Keys[i].time < time) i++;
            Keyframe k0 = m_Keys[i - 1], k1 = m_Keys[i];
            float dt = k1.time - k0.time;
            if (dt <= 0f) return k1.value;
            if (float.IsInfinity(k0.outTangent) || float.IsInfinity(k1.inTangent)) return k0.value;
            float s = (time - k0.time) / dt;
            float s2 = s * s, s3 = s2 * s;
            float h00 = 2f * s3 - 3f * s2 + 1f;
            float h10 = s3 - 2f * s2 + s;
            float h01 = -2f * s3 + 3f * s2;
            float h11 = s3 - s2;
            return h00 * k0.value + h10 * dt * k0.outTangent + h01 * k1.value + h11 * dt * k1.inTangent;
        }

        public int AddKey(float time, float value)
        {
            float tangent = 0f;
            int n = m_Keys.Count;
            if (n >= 1)
            {
                int i = 0;
                while (i < n && m_Keys[i].time < time) i++;
                Keyframe? prev = i > 0 ? m_Keys[i - 1] : (Keyframe?)null;
                Keyframe? next = i < n ? m_Keys[i] : (Keyframe?)null;
                if (prev.HasValue && next.HasValue && next.Value.time - prev.Value.time > 0f)
                    tangent = (next.Value.value - prev.Value.value) / (next.Value.time - prev.Value.time);
                else if (prev.HasValue && time - prev.Value.time > 0f)
                    tangent = (value - prev.Value.value) / (time - prev.Value.time);
                else if (next.HasValue && next.Value.time - time > 0f)
                    tangent = (next.Value.value - value) / (next.Value.time - time);
            }
            return AddKey(new Keyframe(time, value, tangent, tangent));
        }

        public int AddKey(Keyframe key)
        {
            int i = 0;
            while (i < m_Keys.Count && m_Keys[i].time < key.time) i++;
            if (i < m_Keys.Count && m_Keys[i].time == key.time) return -1;
            m_Keys.Insert(i, key);
            return i;
        }

        public int MoveKey(int index, Keyframe key)
        {
            m_Keys.RemoveAt(index);
            int i = AddKey(key);
            return i;
        }

        public void RemoveKey(int index) => m_Keys.RemoveAt(index);

        public void ClearKeys() => m_Keys.Clear();

        public bool Equals(AnimationCurve other)
        {
            if (ReferenceEquals(other, null)) return false;
            if (ReferenceEquals(this, other)) return true;
            if (m_Keys.Count != other.m_Keys.Count) return false;
            for (int i = 0; i < m_Keys.Count; i++)
                if (!m_Keys[i].Equals(other.m_Keys[i])) return false;
            return true;
        }

        public override bool Equals(object o) => o is AnimationCurve c && Equals(c);
        public override int GetHashCode() => base.GetHashCode();
    }
}
