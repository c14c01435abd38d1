/*
 * UI handlers for gameplay options. Each public method stores a value in PlayerPreferences or
 * GlobalOffset and sets its widget to match, so the same call serves both user input and loading.
 * OnEnable replays every stored value each time the panel is enabled, which also raises each
 * preference's change event again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class GameplaySettings : MonoBehaviour
{
    [SerializeField] Toggle showFpsToggle;
    [SerializeField] TMP_Dropdown fpsLimitDropdown;
    [Space]
    [SerializeField] int offsetMax = 500;
    [SerializeField] TMP_InputField offsetInputField;
    [SerializeField] Toggle specialSectionEffectsToggle;
    [SerializeField] Slider scaleSlider;
    [SerializeField] TMP_InputField nicknameInputField;
    [SerializeField] Toggle swapAccuracyComboToggle;
    [SerializeField] Toggle judgementBarToggle;

    void OnEnable()
    {
        ShowFps(PlayerPreferences.ShowFps);
        FpsLimit(FpsLimitDropdownValue(PlayerPreferences.VsyncCount, PlayerPreferences.FpsLimit));
        Offset(GlobalOffset.OffsetMs);
        SpecialSectionEffects(PlayerPreferences.SpecialSectionEffects);
        Scale(PlayerPreferences.PlayfieldScale);
        Nickname(PlayerPreferences.Nickname);
        SwapAccuracyCombo(PlayerPreferences.SwapAccuracyCombo);
        ToggleJudgementBar(PlayerPreferences.JudgementBar);
    }

    public void ShowFps(bool state)
    {
        PlayerPreferences.ShowFps = state;
        showFpsToggle.isOn = state;
    }

    /// <summary>
    /// Dropdown index 0 turns vsync on with no frame cap. Indexes 1–5 cap at 30, 60, 75, 144 and
    /// 240 with vsync off. Index 6, or any other index, means vsync off with a stored limit of 0.
    /// </summary>
    public void FpsLimit(int value)
    {
        var vsync = value == 0 ? 1 : 0;
        var fpsLimit = value switch
        {
            0 => 0,
            1 => 30,
            2 => 60,
            3 => 75,
            4 => 144,
            5 => 240,
            6 => 0,
            _ => 0
        };

        PlayerPreferences.FpsLimit = fpsLimit;
        PlayerPreferences.VsyncCount = vsync;
        fpsLimitDropdown.value = value;
    }

    /// <summary>
    /// Inverse of FpsLimit's table. Vsync on gives 0 whatever limit is stored, and an unlisted
    /// limit such as 120 falls to 6. Example: vsync 0 with limit 144 gives 4, and FpsLimit(4) then
    /// stores the same pair again.
    /// </summary>
    int FpsLimitDropdownValue(int vsyncCount, int fpsLimit)
    {
        if (vsyncCount == 1)
        {
            return 0;
        }

        return fpsLimit switch
        {
            30 => 1,
            60 => 2,
            75 => 3,
            144 => 4,
            240 => 5,
            0 => 6,
            _ => 6,
        };
    }

    /// <summary>
    /// Used when loading and does not clamp. Typed input goes through the string overload below.
    /// </summary>
    public void Offset(int value)
    {
        GlobalOffset.OffsetMs = value;
        offsetInputField.text = value.ToString();
    }

    public void Offset(string value)
    {
        // Text that is not an integer is ignored, leaving both the stored offset and the field's
        // text as they were.
        if (!int.TryParse(value, out int offsetMs))
        {
            return;
        }

        // Clamped to ±offsetMax and written back to the field. With the default 500, typing 750
        // stores 500 and the field shows 500.
        offsetMs = Mathf.Clamp(offsetMs, -offsetMax, offsetMax);
        GlobalOffset.OffsetMs = offsetMs;
        offsetInputField.text = offsetMs.ToString();
    }

    public void SpecialSectionEffects(bool state)
    {
        PlayerPreferences.SpecialSectionEffects = state;
        specialSectionEffectsToggle.isOn = state;
    }

    public void Scale(float scale)
    {
        PlayerPreferences.PlayfieldScale = scale;
        scaleSlider.value = scale;
    }

    public void Nickname(string newName)
    {
        PlayerPreferences.Nickname = newName;
        nicknameInputField.text = newName;
    }

    public void SwapAccuracyCombo(bool state)
    {
        PlayerPreferences.SwapAccuracyCombo = state;
        swapAccuracyComboToggle.isOn = state;
    }

    public void ToggleJudgementBar(bool state)
    {
        PlayerPreferences.JudgementBar = state;
        judgementBarToggle.isOn = state;
    }
}
