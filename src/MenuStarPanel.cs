/*
 * Shows the selected song's star progress in the menu: the earned/maximum star count, a combo goal
 * line and one description per star. It subscribes to the carousel's song-change event after a
 * one-frame wait and refreshes whenever the song changes.
 */
using TMPro;
using UnityEngine;
using Utils;

public class MenuStarPanel : MonoBehaviour
{
    [SerializeField] private SongSelectionCarousel songSelection;
    [SerializeField] private TextMeshProUGUI starCounter;
    [Space]
    [SerializeField, Header("Description")] private TextMeshProUGUI[] starDescriptions;
    [SerializeField] private TextMeshProUGUI comboText;

    /// <summary>
    /// The goal is half the total note count passed through Ceil. For example, 7 notes give 3.5 and
    /// the text "Get at least 4 / 7".
    /// </summary>
    string ComboText(int maxCombo)
    {
        return $"Get at least {(maxCombo * 0.5f).Ceil()} / {maxCombo} \n max combo";
    }

    private void OnEnable()
    {
        // Waits one frame's delta time (scaled) before subscribing. If the panel was disabled in
        // the meantime it neither subscribes nor updates.
        WaitUtils.Wait(Time.deltaTime, scaled: true, () =>
        {
            if (!isActiveAndEnabled)
                return;
            songSelection.OnSelectedSongChanged += UpdateUI;
            UpdateUI(songSelection.selectedSong);
        });
    }

    private void OnDisable()
    {
        songSelection.OnSelectedSongChanged -= UpdateUI;
    }

    void UpdateUI(Song song)
    {
        var (starCount, maxStarCount) = StarSystem.GetStarCount(song);
        starCounter.text = $"{starCount} / {maxStarCount}";

        var stars = StarSystem.GetStars(song);
        var starMultiplier = song.starMultiplier;
        // The max combo is the total of left and right disc notes.
        var maxCombo = song.leftDiscNotes.Length + song.rightDiscNotes.Length;

        comboText.text = ComboText(maxCombo);
        
        // Descriptions are filled in reverse star order: description 0 reflects stars[4] and
        // description 4 reflects stars[0]. Each shows either 0 or the song's star multiplier out
        // of the multiplier.
        for (int i = 0; i < 5; i++)
        {
            starDescriptions[i].text = stars[4 - i] == false
                ? $"0 / {starMultiplier}"
                : $"{starMultiplier} / {starMultiplier}";
        }
    }
}
