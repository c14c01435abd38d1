/*
 * Merges the two discs into one once the song passes startTime. Init and Start reset the one-shot
 * startedMerge flag, and Start caches the discs' text transforms. The first EventUpdate past
 * startTime calls Merge, which starts manually timed LeanTween tweens lasting endTime minus
 * startTime. They scale both discs, move them to the world origin, raise the left text and shift
 * the combo display. StartCurrent and EndCurrent copy the editor's timeline time into these bounds
 * and do nothing when no SongEditor exists.
 */
using TMPro;
using UnityEngine;
using UnityTemplateProjects;

[CreateAssetMenu(fileName = "MergeCirclesEvent",
    menuName = "ScriptableObjects/CustomEvents/MergeCirclesEvent")]
public class MergeCirclesEvent : CustomSongEvent
{
    public float startTime;
    public float endTime;
    [Space] public float textOffset = 1;
    public float comboOffset = 5f;
    public Vector3 leftCircleScale;
    public Vector3 rightCircleScale;
    public LeanTweenType moveType;
    public LeanTweenType scaleType;

    private Transform leftText;
    private Transform rightText;
    
    /// <summary>
    /// Kept out of serialization so a merge that has played does not persist in the asset; it is
    /// reset in both Init and Start.
    /// </summary>
    [System.NonSerialized]
    private bool startedMerge = false;

    public void StartCurrent()
    {
        var editor = FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
        
        startTime = editor.TimelineTime;
    }
    
    public void EndCurrent()
    {
        var editor = FindObjectOfType<SongEditor>();
        if(editor == null)
            return;
        
        endTime = editor.TimelineTime;
    }
    
    public override void Init(TimeManager _timeManager, AudioPeer _audioPeer, DiscController _leftDisc, DiscController _rightDisc, Canvas _mainCanvas)
    {
        // Clears the shared merge state before the base setup runs.
        DiscMergeState.merged = false;
        startedMerge = false;
        base.Init(_timeManager, _audioPeer, _leftDisc, _rightDisc, _mainCanvas);
    }

    public override void Start()
    {
        startedMerge = false;
        leftText = leftDisc.GetComponentInChildren<TextMeshPro>().transform;
        rightText = rightDisc.GetComponentInChildren<TextMeshPro>().transform;
    }

    public override void SpawnPrefabs(CustomEventHandler eventHandler)
    {
        
    }

    public override void EventUpdate(float deltaTime)
    {
        if(!startedMerge && timeManager.GetCurrentAudioTime() > startTime)
        {
            startedMerge = true;
            Merge();
        }
    }

    private void Merge()
    {
        // Example: startTime 30 and endTime 34 give 4-second tweens. The length stays the same
        // even if EventUpdate first sees the time late.
        var duration = endTime - startTime;
        
        leftDisc.transform.LeanScale(leftCircleScale, duration)
            .setUseManualTime(true)
            .setEase(scaleType);
        
        rightDisc.transform.LeanScale(rightCircleScale, duration)
            .setUseManualTime(true)
            .setEase(scaleType);

        leftDisc.transform.LeanMove(Vector3.zero, duration)
            .setUseManualTime(true)
            .setEase(moveType)
            .setOnComplete(() =>
            {
                // Only after the left disc arrives do its DiscSymbol and Reflection children
                // shrink to zero over 0.25 seconds and then get deactivated.
                var textSymbol = leftDisc.transform.Find("DiscSymbol");
                textSymbol.transform.LeanScale(Vector3.zero, 0.25f)
                    .setOnComplete(() => textSymbol.gameObject.SetActive(false));

                var reflection = leftDisc.transform.Find("Reflection");
                reflection.transform.LeanScale(Vector3.zero, 0.25f)
                    .setOnComplete(() => reflection.gameObject.SetActive(false));
            });

        rightDisc.transform.LeanMove(Vector3.zero, duration)
            .setUseManualTime(true)
            .setEase(moveType);

        leftText.transform.LeanMoveLocalY(leftText.transform.localPosition.y + textOffset, duration)
            .setUseManualTime(true)
            .setEase(moveType);

        var scoreManager = mainCanvas.GetComponent<ScoreManager>();
        scoreManager.comboText.transform.parent.GetComponent<RectTransform>().LeanMoveX(comboOffset, duration).setUseManualTime(true);
    }
}
