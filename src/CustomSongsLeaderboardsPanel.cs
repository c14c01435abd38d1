/*
 * Shows the local top scores for the selected custom song and difficulty, and slides the panel's
 * bottom edge according to whether the song has extra difficulties. While enabled it listens for
 * selection changes from the songs panel and difficulty changes from the view panel, refreshing
 * once on enable and removing the handlers on disable. Scores are looked up under a key of the
 * song's display name followed by the difficulty name in parentheses.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class CustomSongsLeaderboardsPanel : MonoBehaviour
{
    [SerializeField] private MenuCustomSongsPanel customSongsPanel;
    [SerializeField] private ScrollRect scrollRect;
    [SerializeField] private CustomSongsViewPanel songPanel;

    [Space]

    [SerializeField] private float foldedBottomClamp = 250;
    [SerializeField] private float unfoldedBottomClamp = 90;

    [SerializeField] private AutoTween foldTween;

    [Space]

    [SerializeField] private TextMeshProUGUI difficultyNameText;

    [SerializeField] private MenuScoreDisplay[] localScoreDisplays;

    private RectTransform rt;

    private void Awake()
    {
        rt = GetComponent<RectTransform>();
    }

    private void OnEnable()
    {
        customSongsPanel.OnSelectedSongChanged += UpdateLeaderboards;
        customSongsPanel.OnSelectedSongChanged += UpdateBottomClamp;
        songPanel.OnDifficultyChanged += UpdateLeaderboards;

        UpdateLeaderboards();
        UpdateBottomClamp();

        scrollRect.verticalNormalizedPosition = 1.25f;
    }

    private void OnDisable()
    {
        customSongsPanel.OnSelectedSongChanged -= UpdateLeaderboards;
        customSongsPanel.OnSelectedSongChanged -= UpdateBottomClamp;
        songPanel.OnDifficultyChanged -= UpdateLeaderboards;
    }

    private void UpdateBottomClamp()
    {
        var song = customSongsPanel.selectedSong;

        // Songs with extra difficulties get the folded clamp (250 by default), others the unfolded
        // clamp (90 by default).
        float to = song.additionalDifficulties.Count > 0 ? foldedBottomClamp : unfoldedBottomClamp;

        float from = rt.offsetMin.y;

        scrollRect.verticalNormalizedPosition = 1;
        // The scroll is reset to the top first; a change under one unit skips the tween.
        if (Math.Abs(to - from) < 1)
        {
            return;
        }

        // Tweens the bottom offset from its current value to the target, pinning the scroll to the
        // top on each step.
        foldTween.Play(LeanTween.value(gameObject, val =>
        {
            rt.SetBottom(val);

            scrollRect.verticalNormalizedPosition = 1;

        }, from, to, foldTween.time));
    }

    private void UpdateLeaderboards()
    {
        var song = customSongsPanel.selectedSong;

        var diff = customSongsPanel.CurrentDifficulty;

        // Falls back to the song's own difficulty name when no difficulty is selected.
        string diffName = diff.HasValue? diff.Value.DifficultyName : customSongsPanel.selectedSong.DifficultyName;
        difficultyNameText.text = "Difficulty: " + diffName;

        // With no stored scores every display is cleared and marked unset.
        if (!LocalLeaderboard.TryGetScores(song.DisplayName + " (" + diffName + ")", out var scores))
        {
            foreach (var display in localScoreDisplays)
            {
                display.UpdateUI("", 0, "", "", "", "\n", null);
                display.set = false;
            }
            return;
        }

        // Displays past the last score are cleared; the first score gets no rank label and a space
        // separator, later ones "2.", "3." and so on with a newline.
        for (int i = 0; i < localScoreDisplays.Length; i++)
        {
            if (i > scores.Length - 1)
            {
                localScoreDisplays[i].UpdateUI("", 0, "", "", "", "\n", null);
                localScoreDisplays[i].set = false;
                continue;
            }

            localScoreDisplays[i].UpdateUI(i == 0 ? "" : $"{i + 1}.", scores[i].scoreValue, scores[i].ComboString, scores[i].AccuracyString, scores[i].grade, i == 0? " " : "\n", scores[i].scoreMetadata);
        }
    }
}
