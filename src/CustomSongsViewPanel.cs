/*
 * Shows details of the selected custom song: name, artist and mapper, length, bpm, note count and
 * density, plus up to four difficulty buttons for songs with extra difficulties. UpdateUI fills
 * the panel and rewires the buttons. SelectDifficulty records the chosen index, raises
 * OnDifficultyChanged, refreshes through UpdateUI and then restyles the buttons to mark the chosen
 * one. Indices point into additionalDifficulties, with -1 used for the button of the default
 * difficulty; Hide, also run on enable, switches back to the unselected view.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomSongsViewPanel : MonoBehaviour
{
    [SerializeField] private GameObject selectedGameObject;
    [SerializeField] private GameObject unselectedGameObject;

    [Space]

    [SerializeField] private TextMeshProUGUI displayName;
    [SerializeField] private TextMeshProUGUI artistAndMapper;
    [SerializeField] private TextMeshProUGUI length;
    [SerializeField] private TextMeshProUGUI bpm;

    [Space]

    [SerializeField] private GameObject difficultiesGameObject;

    [SerializeField] private Button[] difficultyButtons;

    [SerializeField] private TextMeshProUGUI difficultyName;
    [SerializeField] private TextMeshProUGUI noteCount;
    [SerializeField] private TextMeshProUGUI noteDensity;

    [SerializeField] private Button playButton;

    [Space]

    [SerializeField] private Sprite selectedSprite;
    [SerializeField] private Color normalColor = Color.white;
    [SerializeField] private Color selectedColor = Color.black;

    [SerializeField] private Color buttonNormalColor;
    [SerializeField] private Color buttonSelectedColor;
    
    /// <summary>
    /// Stays -1 until a difficulty button is picked; it is passed to song.GetDifficulty to choose
    /// the data shown.
    /// </summary>
    public int currentDifficulty = -1;

    public event Action OnDifficultyChanged;

    private void OnEnable() => Hide();

    public void UpdateUI(CustomSong song)
    {
        displayName.text = song.DisplayName;
        artistAndMapper.text = song.Artist + " (" + song.mapperName + ")";

        float time = song.Length();

        // For example, 125.7 s shows as "2:05".
        length.text = $"Length: {Mathf.FloorToInt(time / 60)}:{Mathf.FloorToInt(time % 60):00}";
        bpm.text = "Bpm: " + song.bpm.ToString(CultureInfo.CurrentCulture);

        difficultiesGameObject.SetActive(song.additionalDifficulties.Count > 0);

        if (song.additionalDifficulties.Count > 0)
        {
            // Every difficulty, the default included, sorted from lowest to highest note density,
            // so the button order follows density.
            List<CustomSong.DifficultyData> difficulties = song.additionalDifficulties.Concat(new CustomSong.DifficultyData[] { song.defaultDifficulty }).OrderBy(diff => diff.NoteDensity()).ToList();

            // With N extra difficulties, buttons 0 to N are shown, e.g. two extras show buttons
            // 0–2 and hide button 3.
            for (int i = 0; i < 4; i++)
            {
                if (i > song.additionalDifficulties.Count)
                {
                    difficultyButtons[i].gameObject.SetActive(false);
                    continue;
                }

                // Position in additionalDifficulties, or -1 when this button holds the default
                // difficulty.
                int buttonDifficultyIndex = -1;
                if (song.additionalDifficulties.Contains(difficulties[i]))
                {
                    buttonDifficultyIndex = song.additionalDifficulties.IndexOf(difficulties[i]);
                }

                // Old listeners are removed so repeated UpdateUI calls do not stack handlers.
                difficultyButtons[i].onClick.RemoveAllListeners();
                difficultyButtons[i].onClick.AddListener(() =>
                {
                    SelectDifficulty(buttonDifficultyIndex, song);
                });

                difficultyButtons[i].GetComponentInChildren<TextMeshProUGUI>(true).text = song.GetDifficulty(buttonDifficultyIndex).DifficultyName;
                difficultyButtons[i].gameObject.SetActive(true);
            }

            // The detail texts follow currentDifficulty, not the buttons' order.
            var dataUsed = song.GetDifficulty(currentDifficulty);

            difficultyName.text = dataUsed.DifficultyName;
            noteCount.text = "Note Count: " + dataUsed.NoteCount();
            noteDensity.text = "Note Density: " + dataUsed.NoteDensity().ToString(CultureInfo.CurrentCulture);
        }
        else
        {
            // Songs without extra difficulties take their stats from the song itself.
            difficultyName.text = song.DifficultyName;
            noteCount.text = "Note Count: " + (song.leftDiscNotes.Length + song.rightDiscNotes.Length);
            noteDensity.text = "Note Density: " + song.NoteDensity().ToString(CultureInfo.CurrentCulture);
        }

        selectedGameObject.SetActive(true);
        unselectedGameObject.SetActive(false);

        // Play is available only if either disc has at least one note.
        playButton.interactable = song.leftDiscNotes.Length + song.rightDiscNotes.Length > 0;
    }

    #region Difficulty button

    public void SelectDifficulty(int difficultyIndex, CustomSong song)
    {
        // For when using the newer format
        currentDifficulty = difficultyIndex;

        // Raised after currentDifficulty is set, so listeners read the new value.
        OnDifficultyChanged?.Invoke();

        UpdateUI(song);

        if (song.additionalDifficulties.Count <= 0)
        {
            return;
        }

        // Built the same way as in UpdateUI, so button i maps to the same difficulty.
        List<CustomSong.DifficultyData> difficulties = song.additionalDifficulties.Concat(new CustomSong.DifficultyData[] { song.defaultDifficulty }).OrderBy(diff => diff.NoteDensity()).ToList();

        for (int i = 0; i < 4; i++)
        {
            if (i > song.additionalDifficulties.Count)
            {
                continue;
            }

            int buttonDifficultyIndex = -1;
            if (song.additionalDifficulties.Contains(difficulties[i]))
            {
                buttonDifficultyIndex = song.additionalDifficulties.IndexOf(difficulties[i]);
            }

            bool isSelected = buttonDifficultyIndex == difficultyIndex;

            difficultyButtons[i].image.overrideSprite = isSelected ? selectedSprite : null;
            difficultyButtons[i].GetComponentInChildren<TextMeshProUGUI>().color = isSelected ? selectedColor : normalColor;

            // ColorBlock is a struct, so the edited copy must be assigned back to the button.
            var colors = difficultyButtons[i].colors;
            colors.disabledColor = isSelected ? buttonSelectedColor : buttonNormalColor;
            colors.normalColor = isSelected ? buttonSelectedColor : buttonNormalColor;
            difficultyButtons[i].colors = colors;

            // For some reason this needs one frame awaited otherwise the disabled color will never be applied
            int buttonIndex = i;
            // Copying i into buttonIndex gives each delayed callback its own index instead of the
            // loop's final value.
            WaitUtils.Wait(Time.deltaTime, false, () => difficultyButtons[buttonIndex].interactable = !isSelected);
            // The selected button is drawn 10% larger.
            difficultyButtons[i].transform.localScale = isSelected ? Vector3.one * 1.1f : Vector3.one;
        }
    }

    #endregion

    public void Hide()
    {
        selectedGameObject.SetActive(false);
        unselectedGameObject.SetActive(true);
    }
}
