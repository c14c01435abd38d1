/*
 * Drives the audio mixer volumes and the global listener pause from stored preferences. Start
 * pushes the saved volumes once, OnEnable and OnDisable keep UpdateAudioLevels subscribed to later
 * changes, and the focus and pause callbacks decide whether audio stops in the background.
 */
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;

public class AudioSettingsApplier : MonoBehaviour
{
    [SerializeField] AudioMixer mixer;

    void Start()
    {
        UpdateAudioLevels(PlayerPreferences.MasterVolume, PlayerPreferences.MusicVolume, PlayerPreferences.SfxVolume);
    }

    void OnEnable()
    {
        PlayerPreferences.OnVolumeChanged += UpdateAudioLevels;
    }

    void OnDisable()
    {
        PlayerPreferences.OnVolumeChanged -= UpdateAudioLevels;
    }

    void UpdateAudioLevels(float master, float music, float sfx)
    {
        // Maps a 0–100 value to decibels as 20·log10(v/100), so 100 gives 0 dB and 50 about -6 dB.
        // Anything under 1 jumps to -999, since log10(0) is negative infinity.
        var masterDb = master < 1 ? -999 : Mathf.Log10(master * .01f) * 20;
        var musicDb = music < 1 ? -999 : Mathf.Log10(music * .01f) * 20;
        var sfxDb = sfx < 1 ? -999 : Mathf.Log10(sfx * .01f) * 20;
        mixer.SetFloat("MasterVol", masterDb);
        mixer.SetFloat("MusicVol", musicDb);
        mixer.SetFloat("SfxVol", sfxDb);
    }

    void OnApplicationFocus(bool hasFocus)
    {
        // Audio keeps running when background muting is off, in the editor with
        // Endpoint.IsEndpoint set, or while build index 3 is active. The pause flag is cleared so
        // an earlier pause does not linger.
        if (!PlayerPreferences.MuteInBg || (Endpoint.IsEndpoint && Application.isEditor) || SceneManager.GetActiveScene().buildIndex == 3)
        {
            AudioListener.pause = false;
            return;
        }

        AudioListener.pause = !hasFocus;
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // A paused app is treated as one without focus.
        OnApplicationFocus(!pauseStatus);
    }
}
