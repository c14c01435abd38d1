/*
 * Runs a callback after a delay, or once a condition holds, by building a coroutine and starting
 * it with Run.
 */
using System;
using System.Collections;
using Utils;
using UnityEngine;

public static class WaitUtils
{
    public static void Wait(float time, bool scaled, Action onComplete)
    {
        WaitIE(time, scaled, onComplete).Run();
    }

    public static IEnumerator WaitIE(float t, bool scaled, Action onComplete)
    {
        // scaled picks WaitForSeconds, which follows Time.timeScale, over WaitForSecondsRealtime,
        // which ignores it.
        if (scaled)
        {
            yield return new WaitForSeconds(t);
        }
        else
        {
            yield return new WaitForSecondsRealtime(t);
        }
        onComplete?.Invoke();
    }

    public static void WaitUntil(Func<bool> isDone, Action onComplete)
    {
        WaitUntilIE(isDone, onComplete).Run();
    }

    public static IEnumerator WaitUntilIE(Func<bool> isDone, Action onComplete)
    {
        // isDone is polled once per frame, starting immediately, so a condition already true
        // completes without yielding.
        while (!isDone())
        {
            yield return null;
        }
        onComplete();
    }
}
