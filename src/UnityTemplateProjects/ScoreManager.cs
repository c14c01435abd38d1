/*
 * Tracks the score, combo and accuracy of one play as notes are judged, then recomputes them when
 * the play ends and records the result. Start resets the static values, scales the maximum score
 * by the active modifiers and splits it into a hit part and a combo part. It also subscribes to
 * note-click events, and each judgement then updates the combo, the running score, the accuracy
 * and the on-screen text. EndPlay rebuilds the score from the per-judgement counters and compares
 * it with the live score. Unless Auto is on, it submits to the leaderboards and star system, then
 * raises its events and initializes the end panel.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TMPro;
using UnityEngine;

using Utils;

namespace UnityTemplateProjects
{
    public class ScoreManager : MonoBehaviour
    {
        [SerializeField] private TimeManager timeManager;
        /// <summary>
        /// Start multiplies this in place by ScoreMultiplier, so after Start it holds the modified
        /// maximum that grades and ratios are measured against.
        /// </summary>
        [SerializeField] private float maxScore = 10_000_000;
        [Range(0, 1)]
        [SerializeField] private float comboScoreContribution = 0.20f; // How much of the score comes from combo
        [SerializeField] private EndPanel endPanel;

        public TextMeshProUGUI scoreText;
        public TextMeshProUGUI comboText;
        /// <summary>
        /// These statics are shared by every instance and reset in Start.
        /// </summary>
        public static int combo;
        public static float score, accuracy;

        private List<double> offsetList = new List<double>();
        /// <summary>
        /// rawHitScore is what one Perfect earns; rawScore and totalAcc add up per-judgement
        /// values.
        /// </summary>
        private float totalNotes, rawHitScore, rawScore, comboScore, totalAcc;
        private float hitScoreMax, comboScoreMax;

        /// <summary>
        /// maxCombo is the longest streak reached, not the property MaxCombo, which is the note
        /// count.
        /// </summary>
        public int maxCombo;
        /// <summary>
        /// Filled only under the No-Hold modifier.
        /// </summary>
        private Note[] holdEnds;
        private int totalHoldEnds = 0, judgedNotes = 0;

        public int totalPerfect = 0, totalGood = 0, totalOk = 0, totalMiss = 0;

        public event Action OnBaseValueUpdate;
        public event Action<int> ScoreUpdate;
        public event Action<Song, float, float, float> OnSubmitScore;

        public const float SCORERATING_SS = 0.98f;
        public const float SCORERATING_S = 0.90f;
        public const float SCORERATING_A = 0.75f;
        public const float SCORERATING_B = 0.6f;
        public const float SCORERATING_C = 0.4f;

        public Song CurrentSong => timeManager.song;

        /// <summary>
        /// Rounds the float note count; EndPlay later replaces totalNotes with the judged count, so
        /// this value can change after the play ends.
        /// </summary>
        public int MaxCombo => totalNotes.Round();

        void Start()
        {
            combo = 0;
            score = 0;
            accuracy = 1;
            judgedNotes = 0;
            if (GameModifiers.NoHold)
            {
                // Hold ends from both discs are kept so accuracy can count the ones already
                // passed.
                holdEnds = CurrentSong.rightDiscNotes.Concat(CurrentSong.leftDiscNotes).Where(note => note.type == NoteType.HoldEnd).ToArray();
                totalHoldEnds = holdEnds.Length;
            }

            // Must run before the split below, so both parts use the modified maximum.
            maxScore *= ScoreMultiplier();
            ShowNewAccuracyCombo();
            // Unsubscribed again in OnDisable.
            NoteClicker.OnNoteClick += UpdateScoreBasedOnJudgement;

            totalNotes = (CurrentSong.leftDiscNotes.Length + CurrentSong.rightDiscNotes.Length);
            hitScoreMax = maxScore * (1f - comboScoreContribution);
            comboScoreMax = maxScore * comboScoreContribution;
            // Example: 8,000,000 spread over 400 notes gives 20,000 per Perfect.
            rawHitScore = hitScoreMax / totalNotes;

            PlayerPreferences.OnSwapAccuracyComboChanged += UpdateOnSwap;
        }

        private float GetJudgementScoreMultiplier(Judgement judgement)
            => judgement switch
            {
                Judgement.Perfect => 1f,
                Judgement.Good => 0.65f,
                Judgement.Ok => 0.3f,
                Judgement.Miss => 0f,
                _ => 0f,
            };

        /// <summary>
        /// A Miss resets the streak and adds no score or accuracy; other judgements raise the
        /// streak and add a weighted share of rawHitScore.
        /// </summary>
        private void UpdateScoreBasedOnJudgement(NoteClicker _, Judgement judgement, double timeOffset)
        {
            judgedNotes++;
            if (judgement == Judgement.Miss)
                combo = 0;
            else
            {
                combo++; // Only resets for Miss
                // comboScore only changes when a new best streak is set. Example: a best of 200
                // out of 400 notes gives half of comboScoreMax.
                if (combo > maxCombo)
                {
                    maxCombo = combo;
                    comboScore = maxCombo / totalNotes * comboScoreMax;
                }
                float judgementAccuracy = GetJudgementScoreMultiplier(judgement);
                rawScore += rawHitScore * judgementAccuracy;
                totalAcc += judgementAccuracy;
            }

            score = rawScore + comboScore;
            if (GameModifiers.NoHold)
            { // Hold ends that already passed count as notes without accuracy
                float time = (float)timeManager.GetCurrentAudioTime();
                // Hold ends whose time is before the current audio time add to the divisor with no
                // accuracy, so they lower accuracy.
                int passedHoldEnds = holdEnds.Count(holdEnd => holdEnd.timeInSec < time);
                accuracy = totalAcc / (judgedNotes + passedHoldEnds);
            }
            else
            {
                // judgedNotes was just incremented, so the divisor is at least 1 here.
                accuracy = totalAcc / judgedNotes;
            }

            OnBaseValueUpdate?.Invoke();
            CountJudgement(judgement);
            ShowNewAccuracyCombo();
            // Offsets feed GetAverageOffset; Enumerable.Average throws on an empty list, so at
            // least one note must have been judged.
            offsetList.Add(timeOffset);
        }

        private void CountJudgement(Judgement judgement)
        {
            switch (judgement)
            {
                case Judgement.Perfect:
                    totalPerfect++;
                    break;
                case Judgement.Good:
                    totalGood++;
                    break;
                case Judgement.Ok:
                    totalOk++;
                    break;
                case Judgement.Miss:
                    totalMiss++;
                    break;
            }
        }

        /// <summary>
        /// Used only by EndPlay when it replays the counters.
        /// </summary>
        private void AddJudgementScore(Judgement judgement)
        {
            float judgementAccuracy = GetJudgementScoreMultiplier(judgement);
            rawScore += rawHitScore * judgementAccuracy;
            totalAcc += judgementAccuracy;
        }

        public bool IsFC()
        {
            // Compares the best streak with the note count; the 0.999 threshold allows for float
            // rounding.
            return (float)maxCombo / MaxCombo > 0.999f;
        }

        public double GetAverageOffset()
        {
            return offsetList.Average();
        }

        private void OnDisable()
        {
            NoteClicker.OnNoteClick -= UpdateScoreBasedOnJudgement;
        }

        private void OnDestroy()
        {
            PlayerPreferences.OnSwapAccuracyComboChanged -= UpdateOnSwap;
        }

        private void UpdateOnSwap(bool _)
        {
            ShowNewAccuracyCombo();
        }

        void ShowNewAccuracyCombo()
        {
            if (PlayerPreferences.SwapAccuracyCombo)
            {
                // Shows at least two integer digits and two decimals, e.g. 0.9876 becomes
                // "98.76%".
                comboText.text = string.Format(CultureInfo.InvariantCulture, "{0:#00.00}%", accuracy * 100);
            }
            else
            {
                comboText.text = $"{combo}x";
            }

            // Spaces in the format are literal, so 9876543 shows as "9 876 543".
            scoreText.text = $"{score.Round():## 000 000}";
        }

        public string GetGradeCharacter()
        {
            // Thresholds scale with the modified maximum: with 10,000,000, an S needs at least
            // 9,000,000.
            if (score >= maxScore * SCORERATING_SS)
                return "SS";
            if (score >= maxScore * SCORERATING_S)
                return "S";
            if (score >= maxScore * SCORERATING_A)
                return "A";
            if (score >= maxScore * SCORERATING_B)
                return "B";
            if (score >= maxScore * SCORERATING_C)
                return "C";
            return "F";
        }

        public string GetModifiersString()
        {
            string returnText = "";
            if (GameModifiers.NoFail)
                returnText += "No-Fail, ";
            if (GameModifiers.Drowsy)
                returnText += "Drowsy, ";
            if (GameModifiers.Rapid)
                returnText += "Rapid, ";
            if (GameModifiers.NoHold)
                returnText += "No-Hold, ";
            if (GameModifiers.Easy)
                returnText += "Easy, ";
            if (GameModifiers.Rough)
                returnText += "Rough, ";

            // Strips the trailing ", "; when no modifier is active, the text becomes "None". Auto
            // is never listed here.
            if (returnText.Length > 1)
                returnText = returnText.Substring(0, returnText.Length - 2);
            else
                returnText = "None";

            return returnText;
        }

        /// <summary>
        /// Multiplies the factors of every active modifier, giving 1 when none is active.
        /// </summary>
        public static float ScoreMultiplier()
        {
            float multiplier = 1f;
            if (GameModifiers.Auto)
                multiplier *= GameModifiers.AutoMultiplier;
            if (GameModifiers.NoFail)
                multiplier *= GameModifiers.NoFailMultiplier;
            if (GameModifiers.Drowsy)
                multiplier *= GameModifiers.DrowsyMultiplier;
            if (GameModifiers.Rapid)
                multiplier *= GameModifiers.RapidMultiplier;
            if (GameModifiers.NoHold)
                multiplier *= GameModifiers.NoHoldMultiplier;
            if (GameModifiers.Easy)
                multiplier *= GameModifiers.EasyMultiplier;
            if (GameModifiers.Rough)
                multiplier *= GameModifiers.RoughMultiplier;
            return multiplier;
        }

        public void EndPlay()
        {
            float scoreBefore = score;
            // Recounts notes from the judgement counters, so MaxCombo afterwards reflects the
            // notes actually judged plus the hold ends under No-Hold.
            totalNotes = totalPerfect + totalGood + totalOk + totalMiss;
            if (GameModifiers.NoHold)
            {
                totalNotes += totalHoldEnds;
            }

            // maxCombo is converted to float before dividing, so this is a fraction of
            // comboScoreMax.
            comboScore = maxCombo / totalNotes * comboScoreMax;
            rawScore = 0;
            totalAcc = 0;
            // Recomputes the hit score in a fixed order from the counters, independent of the live
            // running totals.
            for (int i = 0; i < totalPerfect; i++)
            {
                AddJudgementScore(Judgement.Perfect);
            }
            for (int i = 0; i < totalGood; i++)
            {
                AddJudgementScore(Judgement.Good);
            }
            for (int i = 0; i < totalOk; i++)
            {
                AddJudgementScore(Judgement.Ok);
            }

            score = rawScore + comboScore;
            accuracy = totalAcc / totalNotes;
            // A raw score within 0.1% of the hit maximum snaps the total to the full maximum,
            // absorbing float drift.
            if (rawScore / hitScoreMax > 0.999f)
            {
                score = maxScore;
            }

            bool isPersonalBest = false;
            // A gap of more than 1000 between the live and recomputed score is logged; the same
            // gap blocks the online submission below.
            if (Math.Abs(score - scoreBefore) > 1000)
            {
                Debug.LogError($"SCORE DEVIATION! Before: {scoreBefore / 100}, After: {score / 100}");
            }

            bool isCustomSong = CurrentSong is CustomSong;
            // Auto plays don't submit scores.
            if (!GameModifiers.Auto)
            {
                float accuracyPercent = accuracy * 100;
                string accuracyText = string.Format(CultureInfo.InvariantCulture, "{0:#00.00}%", accuracyPercent);
                string dateText = DateTime.Today.ToString("dd.MM.yyyy", CultureInfo.InvariantCulture);

                // Only submit online when the recalculated score matches the live one
                if (!isCustomSong && Math.Abs(score - scoreBefore) <= 1000)
                {
                    // The metadata is pipe-separated: grade, accuracy text, best streak over note
                    // count, date, and the modifier list.
                    Leaderboards.SendScore(score.Ceil(), $"{GetGradeCharacter()}|{accuracyText}|{maxCombo}/{MaxCombo}|{dateText}|{GetModifiersString()}", CurrentSong.leaderboardID);
                }

                // The personal best is checked before this score is added to the local
                // leaderboard.
                isPersonalBest = LocalLeaderboard.IsPb(CurrentSong, score.Ceil());

                LocalScore localScore = new LocalScore
                {
                    scoreValue = score.Round(),
                    combo = maxCombo,
                    maxCombo = MaxCombo,
                    accPercent = accuracyPercent,
                    grade = GetGradeCharacter(),
                    scoreMetadata = new MenuScoreDisplay.ScoreMetadata(
                        dateText,
                        GetModifiersString())
                };
                LocalLeaderboard.AddScore(CurrentSong, localScore);
                if (!isCustomSong)
                {
                    // Accuracy, combo ratio and score ratio are passed as fractions of 1, with the
                    // song's star multiplier.
                    StarSystem.SubmitScore(CurrentSong, accuracyPercent * 0.01f, (float)maxCombo / MaxCombo, score / maxScore, CurrentSong.starMultiplier);
                }
            }
            // These events and the end panel run even in Auto play, when nothing is submitted.
            ScoreUpdate?.Invoke(score.Ceil());
            OnSubmitScore?.Invoke(CurrentSong, accuracy, (float)maxCombo / MaxCombo, score / maxScore);
            endPanel.Init(timeManager, this, isPersonalBest, GetAverageOffset());
        }
    }
}
