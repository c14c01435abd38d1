/*
 * Edits a list of size-change triggers, each a start time plus a size, through a times list UI.
 * Add, remove and set-to-current-time presses arrive as events from the list. Each one changes the
 * target's changes, re-sorts them by start time and rebuilds the rows, so row i shows changes[i].
 * Each rebuild also rebinds the size slider on every row.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class ChangeSizeEventEditor : CustomEventEditor<ChangeSpecialSectionSizeEvent>
{
    [SerializeField]
    private SongEditor songEditor;
    [SerializeField]
    private CustomEventTimesList timesList;

    private List<float> TimeList()
    {
        return target.changes.Select(a => a.startTime).ToList();
    }

    private void OnEnable()
    {
        timesList.OnPressedAdd += AddNew;
        timesList.OnPressedRemove += RemoveAt;
        timesList.OnPressedCurrentTime += CurrentTimeAt;

        UpdateList();
    }

    private void OnDisable()
    {
        timesList.OnPressedAdd -= AddNew;
        timesList.OnPressedRemove -= RemoveAt;
        timesList.OnPressedCurrentTime -= CurrentTimeAt;
    }

    private void AddNew()
    {
        // A new trigger starts at the timeline's current time; the sort then moves it into place.
        target.changes.Add(new ChangeSpecialSectionSizeEvent.Change { startTime = songEditor.TimelineTime });
        Sort();
        UpdateList();
    }

    private void RemoveAt(int index)
    {
        target.changes.RemoveAt(index);
        Sort();
        UpdateList();
    }

    private void CurrentTimeAt(int index)
    {
        target.changes[index].startTime = songEditor.TimelineTime;
        Sort();
        UpdateList();
    }

    private void Sort()
    {
        target.changes = target.changes.OrderBy(a => a.startTime).ToList();
    }

    private void UpdateList()
    {
        timesList.UpdateList(TimeList());

        for (int i = 0; i < target.changes.Count; i++)
        {
            var slider = timesList.timeTriggerList[i].GetComponentInChildren<Slider>();
            // Rows are pooled, so old listeners are cleared before the value is set; otherwise
            // setting it would fire a closure bound to an earlier index.
            slider.onValueChanged.RemoveAllListeners();
            slider.GetComponentInChildren<SliderText>().OnEnable();
            // The range is set before the value, so stored sizes within 0.2–2 are not clamped by
            // the slider's previous range.
            slider.maxValue = 2;
            slider.minValue = 0.2f;
            slider.value = target.changes[i].size;
            // Copies the loop variable so each closure keeps its own row index rather than the
            // final value of i.
            int index = i;
            slider.onValueChanged.AddListener((float val) => UpdateChangeSize(index, val));
        }
    }

    private void UpdateChangeSize(int index, float value)
    {
        // Size is kept to two decimals, e.g. 1.237 becomes 1.24.
        target.changes[index].size = Mathf.Round(value * 100f) / 100f;
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        // Checks the passed event rather than the shown target, so any event of this type can be
        // validated.
        if (((ChangeSpecialSectionSizeEvent)_target).changes.Count <= 0)
        {
            errorMessage = "Change size event needs at least one trigger";
            return false;
        }     

        return base.ValidateEvent(_target, out errorMessage);
    }
}
