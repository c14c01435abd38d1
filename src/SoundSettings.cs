/*
 * UI handlers for sound options. Each one stores its value in PlayerPreferences and syncs its
 * widget; Start replays the stored values to initialise the widgets.
 */
using UnityEngine;
using UnityEngine.UI;

public class SoundSettings : MonoBehaviour
{
    [SerializeField] Toggle muteHitsoundsToggle;
    [SerializeField] Toggle releaseHitsoundToggle;
    [SerializeField] Toggle muteInBgToggle;
    [SerializeField] Slider masterSlider;
    [SerializeField] Slider musicSlider;
    [SerializeField] Slider sfxSlider;

    void Start()
    {
        MuteHitsounds(PlayerPreferences.MuteHitsounds);
        ReleaseHitsounds(PlayerPreferences.HoldReleaseHitsound);
        MuteInBg(PlayerPreferences.MuteInBg);
        Master(PlayerPreferences.MasterVolume);
        Music(PlayerPreferences.MusicVolume);
        Sfx(PlayerPreferences.SfxVolume);
    }

    public void MuteHitsounds(bool state)
    {
        PlayerPreferences.MuteHitsounds = state;
        muteHitsoundsToggle.isOn = state;
        // The release-hitsound toggle is locked while hitsounds are muted, but its stored value is
        // left as it was.
        releaseHitsoundToggle.interactable = !state;
    }

    public void ReleaseHitsounds(bool state)
    {
        PlayerPreferences.HoldReleaseHitsound = state;
        releaseHitsoundToggle.isOn = state;
    }

    public void MuteInBg(bool state)
    {
        PlayerPreferences.MuteInBg = state;
        muteInBgToggle.isOn = state;
    }

    public void Master(float value)
    {
        // Each volume setter raises OnVolumeChanged with all three volumes, so Start alone raises
        // it three times.
        PlayerPreferences.MasterVolume = value;
        masterSlider.value = value;
    }

    public void Music(float value)
    {
        PlayerPreferences.MusicVolume = value;
        musicSlider.value = value;
    }

    public void Sfx(float value)
    {
        PlayerPreferences.SfxVolume = value;
        sfxSlider.value = value;
    }
}
