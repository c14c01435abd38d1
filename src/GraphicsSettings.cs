/*
 * UI handlers for graphics options. Each one stores its value in PlayerPreferences and syncs its
 * widget; the appliers react through the change events, while the fullscreen mode is set on Screen
 * right here. Start replays the stored values once to initialise the widgets.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GraphicsSettings : MonoBehaviour
{
    [SerializeField] Slider mobileResolutionScaleSlider;
    [SerializeField] TMP_Dropdown fullscreenModeDropdown;
    [SerializeField] Toggle blurToggle;
    [SerializeField] Slider bloomSlider;
    [SerializeField] Toggle noteParticlesToggle;
    [SerializeField] Toggle songParticlesToggle;
    [SerializeField] Toggle ambientParticlesToggle;

    void Start()
    {
        MobileResolutionScale(PlayerPreferences.MobileResolutionScale);
        FullscreenMode(PlayerPreferences.FullscreenMode);
        Blur(PlayerPreferences.Blur);
        Bloom(PlayerPreferences.BloomAmount);
        NoteParticles(PlayerPreferences.NoteParticles);
        SongParticles(PlayerPreferences.SongParticles);
        AmbientParticles(PlayerPreferences.AmbientParticles);
    }

    public void MobileResolutionScale(float value)
    {
        // Stored rounded to a whole number while the slider keeps the raw value, so 299.6 is
        // stored as 300.
        PlayerPreferences.MobileResolutionScale = Mathf.RoundToInt(value);
        mobileResolutionScaleSlider.value = value;
    }

    public void FullscreenMode(int value)
    {
        PlayerPreferences.FullscreenMode = value;
        fullscreenModeDropdown.value = value;
        // Index 0 is windowed, 1 a full-screen window and 2 exclusive full-screen. Any other index
        // also gives exclusive, the same as the stored default of 2.
        Screen.fullScreenMode = value switch
        {
            0 => FullScreenMode.Windowed,
            1 => FullScreenMode.FullScreenWindow,
            2 => FullScreenMode.ExclusiveFullScreen,
            _ => FullScreenMode.ExclusiveFullScreen,
        };
    }

    public void Blur(bool value)
    {
        PlayerPreferences.Blur = value;
        blurToggle.isOn = value;
    }

    public void Bloom(float value)
    {
        PlayerPreferences.BloomAmount = value;
        bloomSlider.value = value;
    }

    public void NoteParticles(bool state)
    {
        PlayerPreferences.NoteParticles = state;
        noteParticlesToggle.isOn = state;
    }

    public void SongParticles(bool state)
    {
        PlayerPreferences.SongParticles = state;
        songParticlesToggle.isOn = state;
    }

    public void AmbientParticles(bool state)
    {
        PlayerPreferences.AmbientParticles = state;
        ambientParticlesToggle.isOn = state;
    }
}
