/*
 * Runs early in Awake and, if a song has been chosen statically, gives it to the TimeManager on
 * the same object and has it set its clip; with no song chosen it does nothing.
 */
using UnityEngine;

[DefaultExecutionOrder(-99)]
public class SongLoader : MonoBehaviour
{
    public static Song songToLoad;

    void Awake()
    {
        if (songToLoad == null)
            return;

        TimeManager timeManager = GetComponent<TimeManager>();

        timeManager.song = songToLoad;
        timeManager.SetClip();
    }
}
