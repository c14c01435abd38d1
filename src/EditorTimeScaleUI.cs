/*
 * Changes playback speed by setting the music source's pitch from a speed index. The editor is
 * paused around the change and resumed a frame later if it was playing.
 */
using UnityEngine;

public class EditorTimeScaleUI : MonoBehaviour
{
    [SerializeField]
    private SongEditor editor;
    [SerializeField]
    private AudioSource musicSource;

    public void UpdateSpeed(int speedIndex)
    {
        bool wasPaused = editor.IsPaused;
        if (!wasPaused)
        {
            editor.Pause();
            editor.paused = true;
        }

        float pitch;
        // Index 0 gives 0.125, and other indices give a quarter per step, so 2 gives 0.5 and 4
        // gives 1.
        switch (speedIndex)
        {
            case 0:
                pitch = 0.125f;
                break;
            default:
                pitch = 0.25f * speedIndex;
                break;
        }

        editor.lastPitch = musicSource.pitch;
        musicSource.pitch = pitch;

        if (wasPaused)
        {
            // Unpausing and pausing at once keeps the place at the new pitch without playing.
            editor.UnPause();
            editor.Pause();
            return;
        }

        WaitUtils.Wait(Time.deltaTime, false, () =>
        {
            editor.UnPause();
            editor.paused = false;
        });
    }
}
