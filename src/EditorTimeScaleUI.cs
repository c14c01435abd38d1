using UnityEngine;

public class EditorTimeScaleUI : MonoBehaviour
{
    [SerializeField]
    private SongEditor editor;
    [SerializeField]
    private AudioSource musicSource;

    public void UpdateSpeed(int i)
    {
        if (!editor.IsPaused)
        {
            editor.Pause();
            editor.paused = true;
        }

        float pitch;
        switch (i)
        {
            case 0:
                pitch = 0.125f;
                break;
            default:
                pitch = 0.25f * i;
                break;
        }

        editor.lastPitch = musicSource.pitch;
        musicSource.pitch = pitch;

        if (!editor.IsPaused)
            return;

        WaitUtils.Wait(Time.deltaTime, false, () =>
        {
            editor.UnPause();
            editor.paused = false;
        });
    }
}
