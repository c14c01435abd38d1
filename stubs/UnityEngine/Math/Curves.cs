// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey and GradientMode.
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
}
