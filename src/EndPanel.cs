/*
 * Fills the end-of-song results panel from a finished play: song title, accuracy, score, combo,
 * grade, per-judgement counts, average offset, a personal-best marker and the active modifiers.
 * Init reads accuracy and score from static ScoreManager members, but it reads combo and judgement
 * counts from the ScoreManager instance passed in.
 */
using System;
using System.Globalization;
using UnityEngine;
using TMPro;
using UnityTemplateProjects;
using Utils;

public class EndPanel : MonoBehaviour
{
    [SerializeField] private TextMeshProUGUI nameText;
    [SerializeField] private TextMeshProUGUI accuracyText;
    [SerializeField] private TextMeshProUGUI scoreText;
    [SerializeField] private TextMeshProUGUI comboText;
    [SerializeField] private GameObject fullCombo;
    [SerializeField] private TextMeshProUGUI gradeText;
    [SerializeField] private GameObject pbGameObject;

    [Space] [SerializeField] private TextMeshProUGUI perfectCount;
    [SerializeField] private TextMeshProUGUI goodCount;
    [SerializeField] private TextMeshProUGUI okCount;
    [SerializeField] private TextMeshProUGUI missCount;
    [SerializeField] private TextMeshProUGUI offsetText;
    [SerializeField] private GameObject mods;
    [SerializeField] private GameObject button_AUTO;
    [SerializeField] private GameObject button_NOFAIL;
    [SerializeField] private GameObject button_SLOWDOWN;
    [SerializeField] private GameObject button_EASY;
    [SerializeField] private GameObject button_MIRROR;
    [SerializeField] private GameObject button_NOHOLD;
    [SerializeField] private GameObject button_SPEEDUP;
    [SerializeField] private GameObject button_HARD;

    public void Init(TimeManager timeManager, ScoreManager scoreManager, bool pb, double avgOffset)
    {
        nameText.text = timeManager.song.Artist + " - " + timeManager.song.DisplayName;
        // Accuracy is stored as a fraction and scaled to a percentage. The invariant format keeps
        // a dot separator and at least two integer digits, so 0.9534 shows as 95.34% and 0.05 as
        // 05.00%.
        var accS = ScoreManager.accuracy * 100f;
        accuracyText.text = "<b>Accuracy</b>:" + string.Format(CultureInfo.InvariantCulture, "{0:#00.00}%", accS);

        // The zero placeholders pad the score to eight digit positions, with literal spaces
        // between groups. A score of 5000 shows as 0 005 000, and 1234567 shows as 1 234 567.
        scoreText.text = $"{ScoreManager.score.Ceil():#0 000 000}";
        comboText.text = $"<font-weight=500>Max Combo</font-weight>: {scoreManager.maxCombo}/{scoreManager.MaxCombo}";
        // Without a full combo, the full-combo object is hidden and the combo text is moved to Y
        // 0.
        if (!scoreManager.IsFC())
        {
            fullCombo.SetActive(false);
            comboText.rectTransform.LeanSetPosY(0);
        }

        // Only an SS grade is wrapped in a color tag; every other grade string is shown as
        // returned.
        string result = scoreManager.GetGradeCharacter();
        if (result == "SS") result = "<color=#FFEEA5>SS</color>"; //Just a little lol
        gradeText.text = result;


        perfectCount.text = scoreManager.totalPerfect + "\n<font-weight=500>Perfect</font-weight>";
        goodCount.text = scoreManager.totalGood + "\n<font-weight=500>Great</font-weight>";
        okCount.text = scoreManager.totalOk + "\n<font-weight=500>Ok</font-weight>";
        missCount.text = scoreManager.totalMiss + "\n<font-weight=500>Miss</font-weight>";

        // F0 rounds to whole milliseconds, so an average of 12.6 shows as 13ms.
        offsetText.text = FormattableString.Invariant($"Avg. Offset: {avgOffset:F0}ms");


        pbGameObject.SetActive(pb);
        
        // Each modifier object is shown only while its GameModifiers flag is set. The container is
        // shown when at least one modifier is active.
        button_AUTO.SetActive(GameModifiers.Auto);
        button_NOFAIL.SetActive(GameModifiers.NoFail);
        button_SLOWDOWN.SetActive(GameModifiers.Drowsy);
        button_EASY.SetActive(GameModifiers.Easy);
        button_MIRROR.SetActive(GameModifiers.Reflection);
        button_NOHOLD.SetActive(GameModifiers.NoHold);
        button_SPEEDUP.SetActive(GameModifiers.Rapid);
        button_HARD.SetActive(GameModifiers.Rough);
        mods.SetActive(GameModifiers.CountActive() > 0);
    }
}
