// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey and GradientMode.
using System;
using System.Linq;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1, PerceptualBlend = 2 }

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

    /// <summary>Colour and alpha keys (times 0..1, kept sorted); Evaluate blends between the keys around a time,
    /// or in Fixed mode takes the next key's value. Without keys it is opaque white.</summary>
    [Serializable]
    public class Gradient
    {
        [SerializeField] GradientColorKey[] colors = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] GradientAlphaKey[] alphas = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])colors.Clone();
            set => colors = Sorted(value, new GradientColorKey(Color.white, 0), k => k.time, (k, t) => new GradientColorKey(k.color, t));
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])alphas.Clone();
            set => alphas = Sorted(value, new GradientAlphaKey(1, 0), k => k.time, (k, t) => new GradientAlphaKey(k.alpha, t));
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        static T[] Sorted<T>(T[] keys, T fallback, Func<T, float> time, Func<T, float, T> at) =>
            keys == null || keys.Length == 0 ? new[] { fallback } : keys.Select(k => at(k, Mathf.Clamp01(time(k)))).OrderBy(time).ToArray();

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            var (i, j, f) = Around(colors.Select(k => k.time).ToArray(), time);
            Color c = Color.LerpUnclamped(colors[i].color, colors[j].color, f);
            (i, j, f) = Around(alphas.Select(k => k.time).ToArray(), time);
            c.a = Mathf.LerpUnclamped(alphas[i].alpha, alphas[j].alpha, f);
            return c;
        }

        /// <summary>The keys before and after t and how far t lies from one to the other.</summary>
        (int, int, float) Around(float[] times, float t)
        {
            int next = Array.FindIndex(times, k => t <= k);
            if (next == 0) return (0, 0, 0);
            if (next < 0) return (times.Length - 1, times.Length - 1, 0);
            // Only Fixed is handled apart. PerceptualBlend falls through to the same linear RGB
            // blend as Blend, unlike Unity, which blends PerceptualBlend gradients in a perceptual
            // colour space.
            if (mode == GradientMode.Fixed) return (next, next, 0);
            float span = times[next] - times[next - 1];
            return (next - 1, next, span > 0 ? (t - times[next - 1]) / span : 1);
        }
    }
}
