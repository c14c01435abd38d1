/*
 * Edits the song's rotation speed change list, which lives on the CustomSong rather than on the
 * event target. The times list adds, removes and retimes entries at the playhead, and each row's
 * input field edits that entry's speed. Every edit re-sorts the list by time and rebuilds the
 * rows, rewiring each field to its current index. Validation allows only one such event among the
 * editor's custom events.
 */
using System.Collections.Generic;
using System.Linq;
using System;
using Sirenix.Utilities;
using TMPro;
using UnityEngine;
using System.Globalization;

public class RotationChangesEventEditor : CustomEventEditor<RotationChangeEvent>
{
    [SerializeField]
    private SongEditor songEditor;

    [SerializeField]
    private CustomEventTimesList timesList;

    private CustomSong song => (CustomSong)songEditor.song;
    [SerializeField] Vector2 rotSpeedMinMax;

	private List<float> TimeList()
    {
        return song.rotationSpeedChanges
            .Select(change => change.timeInSec).ToList();
    }

    private void OnEnable()
    {
        timesList.OnPressedAdd += AddNew;
        timesList.OnPressedRemove += RemoveAt;
        timesList.OnPressedCurrentTime += CurrentTimeAt;

        // Replaces a null or empty list with a fresh one so later Add calls have a list to work
        // on.
        if (song.rotationSpeedChanges.IsNullOrEmpty())
            song.rotationSpeedChanges = new List<RotationSpeedChange>();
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
        // The time argument is the playhead scaled by 1000 and rounded, e.g. 12.3456 becomes
        // 12346, and the speed starts at the difficulty's rotationSpeed.
        song.rotationSpeedChanges.Add(new RotationSpeedChange(
            Mathf.Round(songEditor.TimelineTime * 1000),
            song.difficultySettings.rotationSpeed)
            );

        Sort();
        UpdateList();
    }

    private void RemoveAt(int index)
    {
        song.rotationSpeedChanges.RemoveAt(index);

        Sort();
        UpdateList();
    }

    private void CurrentTimeAt(int index)
    {
        song.rotationSpeedChanges[index].time = Mathf.Round(songEditor.TimelineTime * 1000);

        Sort();
        UpdateList();
    }

    private void Sort()
    {
        songEditor.song.rotationSpeedChanges = songEditor.song.rotationSpeedChanges.OrderBy(change => change.time).ToList();
    }

    private void UpdateList()
    {
        timesList.UpdateList(TimeList());

        // Row i is paired with change i, so this relies on the rows having just been rebuilt from
        // the sorted list; clearing listeners first keeps repeated refreshes from stacking
        // handlers on a field.
        for (int i = 0; i < song.rotationSpeedChanges.Count; i++)
        {
            var inputField = timesList.timeTriggerList[i].GetComponentInChildren<TMP_InputField>();
            inputField.onEndEdit.RemoveAllListeners();
            inputField.text = song.rotationSpeedChanges[i].rotationSpeed.ToString(CultureInfo.CurrentCulture);

            // A per-iteration copy, since a lambda capturing i would see the loop's final value.
            int index = i; 
            inputField.onEndEdit.AddListener((string val) => UpdateRotationSpeed(inputField,index,val));
        }
    }

    private void UpdateRotationSpeed(TMP_InputField inputField, int index, string value)
    {
        // Text that doesn't parse in the current culture is ignored and the stored speed is kept.
        if (!float.TryParse(value, NumberStyles.Float, CultureInfo.CurrentCulture, out float floatValue))
            return;

        inputField.text = floatValue.ToString(CultureInfo.CurrentCulture);
        song.rotationSpeedChanges[index].rotationSpeed = floatValue;
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        // Counts RotationChangeEvent entries in the first EditorCustomEvents parent, inactive ones
        // included, and rejects more than one.
        if (GetComponentsInParent<EditorCustomEvents>(true)[0].CustomEvents.Count(e=>e.customEvent is RotationChangeEvent) > 1)
        {
            errorMessage = "There can be only one Rotation Speed Changes Event.";

            return false;
        }
        return base.ValidateEvent(_target, out errorMessage);
    }

}
