/*
 * A set of shared extension helpers: culture-tolerant float parsing, time formatting, a median,
 * value tweens that write a property through a setter on each step, Unity object utilities, UTF-8
 * truncation, gradient blending and a random pick. Static code runs coroutines on one host object
 * that is made on first use. Apart from that host, the helpers keep no state between calls.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;

public static class ClassExtensions
{
    /// <summary>
    /// An empty MonoBehaviour, needed only because StartCoroutine has to be called on a component.
    /// </summary>
    private class CoroutineRunner : MonoBehaviour { }

    /// <summary>
    /// Made on the first Run and reused afterwards. Unity's null check treats a destroyed host as
    /// null, so a new one is built.
    /// </summary>
    private static CoroutineRunner runner;

    /// <summary>
    /// Parses a float written by the project's own writers (current culture), or an invariant one;
    /// 0 for text that is no number (the note angle field shows "Default").
    /// </summary>
    public static float ParseAsFloat(this string value)
    {
        // The current culture is tried first, so "1,5" gives 1.5 under a culture that uses a
        // decimal comma.
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out float result))
            return result;
        // As a fallback, commas become points and the text is parsed invariantly, so "1,5" still
        // gives 1.5 elsewhere. Text that is null or not a number leaves result at 0.
        float.TryParse(value?.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture, out result);
        return result;
    }

    public static Queue<T> ToQueue<T>(this IEnumerable<T> source) => new Queue<T>(source);

    /// <summary>Runs a coroutine on a hidden host that survives scene loads.</summary>
    public static Coroutine Run(this IEnumerator routine)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("CoroutineRunner");
            // HideAndDontSave keeps the host out of the hierarchy and out of saved scenes, and
            // DontDestroyOnLoad keeps its coroutines running through scene loads.
            host.hideFlags = HideFlags.HideAndDontSave;
            UnityEngine.Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<CoroutineRunner>();
        }
        return runner.StartCoroutine(routine);
    }

    public static int Round(this float value) => Utils.Extensions.Round(value);

    public static Vector3 ToVector3(this float value) => new Vector3(value, value, value);

    public static Vector3 WithX(this Vector3 v, float x) => new Vector3(x, v.y, v.z);
    public static Vector3 WithY(this Vector3 v, float y) => new Vector3(v.x, y, v.z);
    public static Vector3 WithZ(this Vector3 v, float z) => new Vector3(v.x, v.y, z);

    public static Color WithAlpha(this Color c, float a) => new Color(c.r, c.g, c.b, a);
    public static Color WithR(this Color c, float r) => new Color(r, c.g, c.b, c.a);
    public static Color WithG(this Color c, float g) => new Color(c.r, g, c.b, c.a);
    public static Color WithB(this Color c, float b) => new Color(c.r, c.g, b, c.a);

    /// <summary>Seconds as minutes and seconds in the given format, e.g. "00:00" or "00:00.000".</summary>
    public static string ToTime(this float seconds, string format = "00:00")
    {
        // The format must contain ':'. The part before it formats the minutes and the part after
        // it formats the seconds.
        string[] parts = format.Split(':');
        // The decimal count is the number of digits after the '.' in the seconds part; for example
        // "00.000" has a length of 6 with the '.' at index 2, giving 3.
        int decimals = parts[1].Contains('.') ? parts[1].Length - parts[1].IndexOf('.') - 1 : 0;
        // The value is truncated rather than rounded. For example, 59.9999 with "00:00" becomes 59
        // and shows "00:59"; formatting alone would round it to "60". Negative input is clamped to
        // 0.
        double total = Math.Floor(Math.Max(0, seconds) * Math.Pow(10, decimals)) / Math.Pow(10, decimals);
        // Example: 75.4567 with "00:00.000" truncates to 75.456, which is 1 minute and 15.456
        // seconds, shown as "01:15.456".
        int minutes = (int)(total / 60);
        return minutes.ToString(parts[0], CultureInfo.InvariantCulture) + ":" +
               (total - minutes * 60).ToString(parts[1], CultureInfo.InvariantCulture);
    }

    /// <summary>The median, or null when there are no values.</summary>
    public static float? Median(this IEnumerable<float> values)
    {
        // Sorts a copy of the values. For an even count it averages the two middle values, e.g.
        // 4,1,3,2 sorts to 1,2,3,4 and gives (2+3)/2 = 2.5.
        float[] sorted = values.OrderBy(v => v).ToArray();
        if (sorted.Length == 0)
            return null;
        int middle = sorted.Length / 2;
        return sorted.Length % 2 == 1 ? sorted[middle] : (sorted[middle - 1] + sorted[middle]) / 2f;
    }

    /// <summary>A point of a screen-space overlay canvas, as a world point seen by the camera.</summary>
    public static Vector3 OverlayCanvasPosToWorldPos(this Vector3 canvasPos, Camera camera)
        => camera.ScreenToWorldPoint(canvasPos);

    /// <summary>
    /// The tween starts from the current color, writes each step through the setter, and is tied to
    /// the graphic's GameObject.
    /// </summary>
    public static LTDescr LeanColor(this Graphic graphic, Color to, float time)
        => LeanTween.value(graphic.gameObject, c => graphic.color = c, graphic.color, to, time);

    public static LTDescr LeanColor(this SpriteRenderer renderer, Color to, float time)
        => LeanTween.value(renderer.gameObject, c => renderer.color = c, renderer.color, to, time);

    public static LTDescr LeanBackgroundColor(this Camera camera, Color to, float time)
        => LeanTween.value(camera.gameObject, c => camera.backgroundColor = c, camera.backgroundColor, to, time);

    public static LTDescr LeanVolume(this AudioSource source, float to, float time)
        => LeanTween.value(source.gameObject, v => source.volume = v, source.volume, to, time);

    public static LTDescr LeanMoveAnchored(this RectTransform rect, Vector2 to, float time)
        => LeanTween.value(rect.gameObject, v => rect.anchoredPosition = v, rect.anchoredPosition, to, time);

    /// <summary>Adds T unless the object has one; true when it was already there.</summary>
    public static bool TryAddComponent<T>(this GameObject gameObject, out T component) where T : Component
    {
        // Returns true and hands back the component already on the object, without adding a second
        // one.
        if (gameObject.TryGetComponent(out component))
            return true;
        component = gameObject.AddComponent<T>();
        return false;
    }

    public static void SetLayerIncludingChildren(this GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        // Recursion sets the layer on every descendant, not only on direct children.
        foreach (Transform child in gameObject.transform)
            child.gameObject.SetLayerIncludingChildren(layer);
    }

    /// <summary>Cuts the text to at most limit bytes in UTF-8 (whole characters), calling onTruncated when it cut.</summary>
    public static string TruncateAnyEncoding(this string text, int limit, Action onTruncated)
    {
        // A string that already fits, or a null string, is returned unchanged and onTruncated is
        // not called.
        if (text == null || Encoding.UTF8.GetByteCount(text) <= limit)
            return text;
        var builder = new StringBuilder();
        int bytes = 0;
        // Counts whole text elements, such as a surrogate pair or a letter with a combining mark,
        // so that none is split. Example: "héllo" with a limit of 5 bytes gives "héll", because é
        // takes 2 bytes and the o would bring the total to 6.
        foreach (string element in EnumerateElements(text))
        {
            bytes += Encoding.UTF8.GetByteCount(element);
            if (bytes > limit)
                break;
            builder.Append(element);
        }
        // Reached only when the text was actually cut.
        onTruncated?.Invoke();
        return builder.ToString();
    }

    private static IEnumerable<string> EnumerateElements(string text)
    {
        TextElementEnumerator e = StringInfo.GetTextElementEnumerator(text);
        while (e.MoveNext())
            yield return e.GetTextElement();
    }

    public static void Print<T>(this IEnumerable<T> items)
    {
        foreach (T item in items)
            Debug.Log(item);
    }

    public static Gradient Lerp(this Gradient from, Gradient to, float t)
    {
        // Merges and sorts the key times of both gradients, evaluates both gradients at each time,
        // and blends the results by t.
        float[] times = from.colorKeys.Select(k => k.time).Concat(to.colorKeys.Select(k => k.time)).Distinct().OrderBy(x => x).ToArray();
        float[] alphaTimes = from.alphaKeys.Select(k => k.time).Concat(to.alphaKeys.Select(k => k.time)).Distinct().OrderBy(x => x).ToArray();
        var gradient = new Gradient();
        // A Unity gradient holds at most 8 keys of each kind, so only the first 8 sorted times are
        // kept.
        gradient.SetKeys(
            times.Take(8).Select(time => new GradientColorKey(Color.Lerp(from.Evaluate(time), to.Evaluate(time), t), time)).ToArray(),
            alphaTimes.Take(8).Select(time => new GradientAlphaKey(Mathf.Lerp(from.Evaluate(time).a, to.Evaluate(time).a, t), time)).ToArray());
        return gradient;
    }

    /// <summary>
    /// The tween starts from the given value, not from the volume's current weight.
    /// </summary>
    public static LTDescr LeanWeight(this Volume volume, float from, float to, float time)
        => LeanTween.value(volume.gameObject, w => volume.weight = w, from, to, time);

    /// <summary>
    /// offsetMin.y is the distance of the rect's bottom edge from its bottom anchor. The x offset
    /// is kept.
    /// </summary>
    public static void SetBottom(this RectTransform rect, float bottom)
        => rect.offsetMin = new Vector2(rect.offsetMin.x, bottom);

    /// <summary>A new list of count items of the list in random order.</summary>
    public static List<T> Shuffle<T>(this List<T> list, int count)
    {
        // Picks from a copy, so the caller's list is left untouched. A count larger than the list
        // returns every item once.
        List<T> pool = new List<T>(list);
        List<T> shuffled = new List<T>();
        while (shuffled.Count < count && pool.Count > 0)
        {
            // Each pick makes a new Squirrel3, whose constructor mixes in a counter that rises
            // with every instance, so seed 0 still gives a different value each time. The upper
            // bound is exclusive, so the index stays within the pool.
            int index = new Squirrel3(0).Range(0, pool.Count);
            shuffled.Add(pool[index]);
            pool.RemoveAt(index);
        }
        return shuffled;
    }
}
