/*
 * Static store for user settings backed by PlayerPrefs. Each property reads its key with a
 * fallback default, and its setter writes the key and then raises a change event. UI panels write
 * through these setters while appliers listen to the static events, so every subscriber must
 * remove its own handler. Setters raise their event even when the value is unchanged.
 */
using System;
using UnityEngine;

public static class PlayerPreferences
{
    public static event Action<string> OnNameChanged;

    public static string Nickname
    {
        // Reads as "Player" until a name has been stored.
        get => PlayerPrefs.GetString("Nickname", "Player");
        set
        {
            PlayerPrefs.SetString("Nickname", value);
            // Raised after the write, so a listener that reads Nickname sees the new name.
            OnNameChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnShowFpsChanged;

    public static bool ShowFps
    {
        // Bools are stored as 1 or 0, and only a stored 1 reads as true. The second argument is
        // used while the key is absent, so ShowFps starts off while Blur or SpecialSectionEffects
        // start on.
        get => PlayerPrefs.GetInt("ShowFps", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("ShowFps", value ? 1 : 0);
            OnShowFpsChanged?.Invoke(value);
        }
    }

    public static event Action<int> OnFpsLimitChanged;

    public static int FpsLimit
    {
        // Defaults to a 144 cap with vsync off, which GameplaySettings shows as dropdown index 4.
        get => PlayerPrefs.GetInt("FpsLimit", 144);
        set
        {
            PlayerPrefs.SetInt("FpsLimit", value);
            OnFpsLimitChanged?.Invoke(value);
        }
    }

    public static event Action<int> OnVsyncCountChanged;

    public static int VsyncCount
    {
        get => PlayerPrefs.GetInt("VsyncCount", 0);
        set
        {
            PlayerPrefs.SetInt("VsyncCount", value);
            OnVsyncCountChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnSpecialSectionEffectsChanged;

    public static bool SpecialSectionEffects
    {
        get => PlayerPrefs.GetInt("SpecialSectionEffects", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("SpecialSectionEffects", value ? 1 : 0);
            OnSpecialSectionEffectsChanged?.Invoke(value);
        }
    }

    public static event Action<float> OnPlayfieldScaleChanged;

    public static float PlayfieldScale
    {
        // Defaults to 1. PlayfieldScaler writes it into the playfield's transform.
        get => PlayerPrefs.GetFloat("PlayfieldScale", 1);
        set
        {
            PlayerPrefs.SetFloat("PlayfieldScale", value);
            OnPlayfieldScaleChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnSwapAccuracyComboChanged;

    public static bool SwapAccuracyCombo
    {
        get => PlayerPrefs.GetInt("SwapAccuracyCombo", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("SwapAccuracyCombo", value ? 1 : 0);
            OnSwapAccuracyComboChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnJudgementBarChanged;

    public static bool JudgementBar
    {
        get => PlayerPrefs.GetInt("JudgementBar", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("JudgementBar", value ? 1 : 0);
            OnJudgementBarChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnMuteHitsoundsChanged;

    public static bool MuteHitsounds
    {
        get => PlayerPrefs.GetInt("MuteHitsounds", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("MuteHitsounds", value ? 1 : 0);
            OnMuteHitsoundsChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnMuteInBgChanged;

    public static bool MuteInBg
    {
        // Defaults to on, so audio pauses when the app loses focus until the player turns this
        // off.
        get => PlayerPrefs.GetInt("MuteInBg", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("MuteInBg", value ? 1 : 0);
            OnMuteInBgChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnHoldReleaseHitsoundChanged;

    public static bool HoldReleaseHitsound
    {
        get => PlayerPrefs.GetInt("HoldReleaseHitsound", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("HoldReleaseHitsound", value ? 1 : 0);
            OnHoldReleaseHitsoundChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// One event carries all three volumes, so a listener can set every mixer group from any single
    /// change.
    /// </summary>
    public static event Action<float, float, float> OnVolumeChanged;

    public static float MasterVolume
    {
        // Volumes are 0–100 percentages. The defaults of 75, 50 and 100 come to about -2.5, -6 and
        // 0 dB in the mixer.
        get => PlayerPrefs.GetFloat("MasterVolume", 75);
        set
        {
            PlayerPrefs.SetFloat("MasterVolume", value);
            // The other two volumes are re-read from storage so the event always carries the full
            // set.
            OnVolumeChanged?.Invoke(value, MusicVolume, SfxVolume);
        }
    }

    public static float MusicVolume
    {
        get => PlayerPrefs.GetFloat("MusicVolume", 50);
        set
        {
            PlayerPrefs.SetFloat("MusicVolume", value);
            OnVolumeChanged?.Invoke(MasterVolume, value, SfxVolume);
        }
    }

    public static float SfxVolume
    {
        get => PlayerPrefs.GetFloat("SfxVolume", 100);
        set
        {
            PlayerPrefs.SetFloat("SfxVolume", value);
            OnVolumeChanged?.Invoke(MasterVolume, MusicVolume, value);
        }
    }

    public static event Action<int> OnMobileResolutionScaleChanged;

    public static int MobileResolutionScale
    {
        // Kept as a whole number; GraphicsSettings rounds the slider value before it is written.
        get => PlayerPrefs.GetInt("MobileResolutionScale", 300);
        set
        {
            PlayerPrefs.SetInt("MobileResolutionScale", value);
            OnMobileResolutionScaleChanged?.Invoke(value);
        }
    }

    public static event Action<int> OnFullscreenModeChanged;

    public static int FullscreenMode
    {
        // The default of 2 maps to exclusive full-screen in GraphicsSettings.
        get => PlayerPrefs.GetInt("FullscreenMode", 2);
        set
        {
            PlayerPrefs.SetInt("FullscreenMode", value);
            OnFullscreenModeChanged?.Invoke(value);
        }
    }

    public static event Action<bool> OnBlurChanged;

    public static bool Blur
    {
        get => PlayerPrefs.GetInt("Blur", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("Blur", value ? 1 : 0);
            OnBlurChanged?.Invoke(value);
        }
    }

    public static event Action<float> OnBloomAmountChanged;

    public static float BloomAmount
    {
        // Written directly into the bloom intensity by BloomEffectScaler, so the default of 1 is
        // an intensity of 1.
        get => PlayerPrefs.GetFloat("BloomAmount", 1);
        set
        {
            PlayerPrefs.SetFloat("BloomAmount", value);
            OnBloomAmountChanged?.Invoke(value);
        }
    }

    /// <summary>
    /// Shared by the three particle flags and carries no value. Listeners re-read whichever flag
    /// they depend on.
    /// </summary>
    public static event Action OnParticlesChanged;

    public static bool NoteParticles
    {
        get => PlayerPrefs.GetInt("NoteParticles", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("NoteParticles", value ? 1 : 0);
            OnParticlesChanged?.Invoke();
        }
    }

    public static bool SongParticles
    {
        get => PlayerPrefs.GetInt("SongParticles", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("SongParticles", value ? 1 : 0);
            OnParticlesChanged?.Invoke();
        }
    }

    public static bool AmbientParticles
    {
        get => PlayerPrefs.GetInt("AmbientParticles", 1) == 1;
        set
        {
            PlayerPrefs.SetInt("AmbientParticles", value ? 1 : 0);
            OnParticlesChanged?.Invoke();
        }
    }

    public static event Action<bool> OnFriendOnlyLeaderboardsChanged;

    public static bool FriendOnlyLeaderboards
    {
        get => PlayerPrefs.GetInt("FriendOnlyLeaderboards", 0) == 1;
        set
        {
            PlayerPrefs.SetInt("FriendOnlyLeaderboards", value ? 1 : 0);
            OnFriendOnlyLeaderboardsChanged?.Invoke(value);
        }
    }
}
