using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

public static class ClassExtensions
{
    private class CoroutineRunner : MonoBehaviour { }

    private static CoroutineRunner runner;

    /// <summary>Parses a float written by the project's own writers (current culture), or an invariant one.</summary>
    public static float ParseAsFloat(this string value)
    {
        if (float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out float result))
            return result;
        return float.Parse(value.Replace(',', '.'), NumberStyles.Float, CultureInfo.InvariantCulture);
    }

    public static Queue<T> ToQueue<T>(this IEnumerable<T> source) => new Queue<T>(source);

    /// <summary>Runs a coroutine on a hidden host that survives scene loads.</summary>
    public static Coroutine Run(this IEnumerator routine)
    {
        if (runner == null)
        {
            GameObject host = new GameObject("CoroutineRunner");
            host.hideFlags = HideFlags.HideAndDontSave;
            Object.DontDestroyOnLoad(host);
            runner = host.AddComponent<CoroutineRunner>();
        }
        return runner.StartCoroutine(routine);
    }
}
