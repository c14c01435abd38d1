/*
 * Sets isQuitting once the application begins quitting, through a hook registered at startup.
 */
using UnityEngine;

public static class QuitUtils
{
    public static bool isQuitting { get; private set; }

    [RuntimeInitializeOnLoadMethod]
    private static void Init()
    {
        Application.quitting += () => isQuitting = true;
    }
}
