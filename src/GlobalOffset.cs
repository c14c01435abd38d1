/*
 * Keeps the millisecond offset in PlayerPrefs under "GlobalOffset"; it reads 0 when unset.
 */
using UnityEngine;

public static class GlobalOffset
{
    public static int OffsetMs
    {
        get => PlayerPrefs.GetInt("GlobalOffset", 0);
        set => PlayerPrefs.SetInt("GlobalOffset", value);
    }
}
