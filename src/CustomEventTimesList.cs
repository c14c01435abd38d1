/*
 * Shows single trigger times as a pooled list of UI rows and marks each on the note timeline.
 * UpdateList fills one row per time, hides the rest and keeps the list for drawing. Row button
 * presses are raised as events with the row index, and the add button raises OnPressedAdd. Drawing
 * is hooked into the timeline only while the component is enabled.
 */
using Shapes;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CustomEventTimesList : MonoBehaviour
{
    [SerializeField]
    private Button addButton;
    [SerializeField]
    private CustomEventTimeTrigger templateTimeTrigger;
    [SerializeField]
    [Space]
    private NoteTimeline timeline;
    [SerializeField]
    private TimelineLineDrawer lineDrawer;

    public List<CustomEventTimeTrigger> timeTriggerList = new List<CustomEventTimeTrigger>();

    public event Action OnPressedAdd;
    public event Action<int> OnPressedRemove;
    public event Action<int> OnPressedCurrentTime;

    private List<float> timeList;

    private void Awake()
    {
        // Hiding the template makes its clones start hidden until UpdateList shows their row.
        templateTimeTrigger.gameObject.SetActive(false);
        addButton.onClick.RemoveAllListeners();
        addButton.onClick.AddListener(AddNew);
    }

    private void OnEnable()
    {
        timeline.DrawAdditionalShapes += DrawTimelineLines;
    }

    private void OnDisable()
    {
        timeline.DrawAdditionalShapes -= DrawTimelineLines;
    }

    private void DrawTimelineLines()
    {
        lineDrawer.DrawTimelineLines(timeline, timeList);
    }

    private void AddNew()
    {
        OnPressedAdd?.Invoke();
    }

    public void UpdateList(List<float> times)
    {
        for (int i = 0; i < times.Count; i++)
        {
            if (i >= timeTriggerList.Count)
            {
                InstantiateTimeTrigger();
            }
            var timeTrigger = timeTriggerList[i];
            timeTrigger.gameObject.SetActive(true);

            var time = times[i];

            timeTrigger.time.text = time.ToTime("00:00.000");

            // Copies the index for the closures; listeners are cleared first since pooled rows
            // keep those bound in earlier updates.
            int buttonIndex = i;
            timeTrigger.currentTimeButton.onClick.RemoveAllListeners();
            timeTrigger.currentTimeButton.onClick.AddListener(() => OnPressedCurrentTime?.Invoke(buttonIndex));
            timeTrigger.removeButton.onClick.RemoveAllListeners();
            timeTrigger.removeButton.onClick.AddListener(() => OnPressedRemove?.Invoke(buttonIndex));
        }

        if (timeTriggerList.Count > times.Count)
        {
            // Extra rows are hidden, not destroyed, e.g. 4 rows and 1 time hide rows 1 to 3.
            for (int i = times.Count; i < timeTriggerList.Count; i++)
            {
                timeTriggerList[i].gameObject.SetActive(false);
            }
        }

        // Keeps the caller's list itself, which DrawTimelineLines reads on each timeline redraw.
        timeList = times;
    }

    private void InstantiateTimeTrigger()
    {
        var timeTrigger = Instantiate(templateTimeTrigger, templateTimeTrigger.transform.parent);
        timeTriggerList.Add(timeTrigger);
    }
}
