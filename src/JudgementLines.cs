/*
 * Draws a marker on a horizontal timing bar for each note click, placed by the click's timing
 * offset. Awake measures the bar's child sections into consecutive x ranges. On each
 * NoteClicker.OnNoteClick, GetBorders picks the range for the offset's timing window, GetT gives
 * the fraction through that window, and the new line is lerped into place. Older lines fade with
 * each new click and are destroyed once faint. TimingMultiplier scales every window by the active
 * speed modifier.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityTemplateProjects;

public class JudgementLines : MonoBehaviour
{
    [SerializeField] private RectTransform judgementLinesParent;
    [SerializeField] private RectTransform judgementLineTemplate;
    [SerializeField] private AutoTween newLineScaleTween;
    [SerializeField] private Vector3 newLineScale;
    [SerializeField, Space] private Transform judgementSectionsParent;

    private List<CanvasGroup> spawnedJudgementLines = new List<CanvasGroup>();

    private float minPosX, maxPosX;
    /// <summary>
    /// Holds one (start, end) x pair per section child, in child order. GetBorders reads indices 0
    /// to 6, from the early miss band to the late miss band.
    /// </summary>
    private Vector2[] judgementBorders;

    /// <summary>
    /// Drowsy wins when both speed flags are set; with neither set, windows keep their base width.
    /// </summary>
    private float TimingMultiplier()
    {
        float timingMultiplier = 1f;
        if (GameModifiers.Drowsy) timingMultiplier = GameModifiers.DrowsySpeed;
        else if (GameModifiers.Rapid) timingMultiplier = GameModifiers.RapidSpeed;
        return timingMultiplier;
    }


    private void Awake()
    {
        newLineScaleTween.autoCancel = false;
        judgementLineTemplate.gameObject.SetActive(false);

        minPosX = judgementLinesParent.offsetMin.x;
        maxPosX = judgementLinesParent.offsetMax.x;

        CreateJudgementBorders();
    }

    /// <summary>
    /// Sections are laid end to end from minPosX using each child's width; their own positions are
    /// ignored. For example, minPosX -300 and widths 50 and 80 give (-300,-250) and (-250,-170).
    /// </summary>
    private void CreateJudgementBorders()
    {
        judgementBorders = new Vector2[judgementSectionsParent.childCount];
        for(int i = 0; i < judgementSectionsParent.childCount; i++)
        {
            var judgement = (RectTransform)judgementSectionsParent.GetChild(i);
            var firstBorder = i == 0 ? minPosX : judgementBorders[i - 1].y;
            var secondBorder = firstBorder + judgement.sizeDelta.x;
            judgementBorders[i] = new Vector2(firstBorder, secondBorder);
        }
    }

    /// <summary>
    /// Re-enabling destroys every line left from the previous session before it starts listening
    /// again.
    /// </summary>
    private void OnEnable()
    {
        foreach(var line in spawnedJudgementLines)
        {
            Destroy(line.gameObject);
        }
        spawnedJudgementLines.Clear();

        NoteClicker.OnNoteClick += SpawnJudgementLine;
    }

    private void OnDisable()
    {
        NoteClicker.OnNoteClick -= SpawnJudgementLine;
    }

    private void SpawnJudgementLine(NoteClicker _, Judgement judgement, double offset)
    {
        var timings = DentedPixel.JudgementTimings.GetForCurrentDifficulty();
        // Removals go to a copy, because removing from the list while iterating it with foreach
        // would throw.
        var cachedSpawnedJudgementLines = new List<CanvasGroup>(spawnedJudgementLines);

        foreach (var spawnedJudgementLine in spawnedJudgementLines)
        {
            // Each click multiplies the alpha of older lines by 0.75. Starting from 1, alpha stays
            // at 0.056 after 10 clicks and drops to 0.042 after 11, so a line is destroyed on the
            // eleventh later click.
            spawnedJudgementLine.alpha *= 0.75f;
            if (spawnedJudgementLine.alpha <= 0.05f)
            {
                cachedSpawnedJudgementLines.Remove(spawnedJudgementLine);
                Destroy(spawnedJudgementLine.gameObject);
            }
        }

        var borders = GetBorders((float)offset, timings);
        // Worked example with multiplier 1, perfect 30 and great 60: offset 45 selects
        // judgementBorders[4], and InverseLerp(30,60,45)=0.5 puts the line in the middle of that
        // section.
        var pos = Mathf.Lerp(borders.x, borders.y, GetT((float)offset, timings));

        // The clone has to be activated explicitly, because the template was hidden in Awake.
        var spawnedJudgement = Instantiate(judgementLineTemplate, transform.position, Quaternion.identity, judgementLinesParent.transform);
        spawnedJudgement.gameObject.SetActive(true);

        spawnedJudgement.anchoredPosition = new Vector2(pos, spawnedJudgement.anchoredPosition.y);

        // The new line tweens to newLineScale over the configured time.
        newLineScaleTween.Play(spawnedJudgement.LeanScale(newLineScale, newLineScaleTween.time));

        cachedSpawnedJudgementLines.Add(spawnedJudgement.GetComponent<CanvasGroup>());

        spawnedJudgementLines = cachedSpawnedJudgementLines;
    }

    private float GetT(float offset, DentedPixel.JudgementTimings timings)
    {
        // Each branch returns how far the offset lies through the window that contains it,
        // matching the windows in GetBorders. Mathf.InverseLerp clamps to 0..1, and any offset no
        // branch catches returns the middle, 0.5.
        if (offset < -timings.ok * TimingMultiplier())
        {
            return Mathf.InverseLerp(-timings.miss * TimingMultiplier(), -timings.ok * TimingMultiplier(), offset);
        } 
        else if(offset >= -timings.ok * TimingMultiplier() && offset < -timings.great * TimingMultiplier()) 
        {
            return Mathf.InverseLerp(-timings.ok * TimingMultiplier(), -timings.great * TimingMultiplier(), offset);
        }
        else if (offset >= -timings.great * TimingMultiplier() && offset < -timings.perfect * TimingMultiplier())
        {
            return Mathf.InverseLerp(-timings.great * TimingMultiplier(), -timings.perfect * TimingMultiplier(), offset);
        }
        else if (offset >= -timings.perfect * TimingMultiplier() && offset < timings.perfect * TimingMultiplier())
        {
            return Mathf.InverseLerp(-timings.perfect * TimingMultiplier(), timings.perfect * TimingMultiplier(), offset);
        }
        else if (offset >= timings.perfect * TimingMultiplier() && offset < timings.great * TimingMultiplier())
        {
            return Mathf.InverseLerp(timings.perfect * TimingMultiplier(), timings.great * TimingMultiplier(), offset);
        }
        else if (offset >= timings.great * TimingMultiplier() && offset < timings.ok * TimingMultiplier())
        {
            return Mathf.InverseLerp(timings.great * TimingMultiplier(), timings.ok * TimingMultiplier(), offset);
        }
        else if (offset < timings.miss * TimingMultiplier())
        {
            return Mathf.InverseLerp(timings.ok * TimingMultiplier(), timings.miss * TimingMultiplier(), offset);
        }

        return 0.5f;
    }

    private Vector2 GetBorders(float offset, DentedPixel.JudgementTimings timings)
    {
        // An offset outside every window falls through to the full span of the bar.
        if(offset >= -timings.miss * TimingMultiplier() && offset < -timings.ok * TimingMultiplier())  return judgementBorders[0];
        else if (offset >= -timings.ok * TimingMultiplier() && offset < -timings.great * TimingMultiplier()) return judgementBorders[1];
        else if (offset >= -timings.great * TimingMultiplier() && offset < -timings.perfect * TimingMultiplier()) return judgementBorders[2];
        else if (offset >= -timings.perfect * TimingMultiplier() && offset < timings.perfect * TimingMultiplier()) return judgementBorders[3];
        else if (offset >= timings.perfect * TimingMultiplier() && offset < timings.great * TimingMultiplier()) return judgementBorders[4];
        else if (offset >= timings.great * TimingMultiplier() && offset < timings.ok * TimingMultiplier()) return judgementBorders[5];
        else if (offset >= timings.ok * TimingMultiplier() && offset < timings.miss * TimingMultiplier()) return judgementBorders[6];
        return new Vector2(minPosX, maxPosX);
        
    }
}
