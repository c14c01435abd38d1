/*
 * Shows timed sections as a pooled list of UI rows and marks them on the note timeline. An owner
 * passes start/end pairs to UpdateList, which fills and shows one row per pair, hides the rest and
 * stores the times. Button presses are raised as events carrying the row index, for the owner to
 * handle. While enabled, it adds its drawing to the timeline's extra-shape callback: a line at
 * every start and end, plus a span per section.
 */
using Shapes;
using System.Collections.Generic;
using System.Linq;
using System;
using UnityEngine;
using UnityEngine.UI;

public class CustomEventSectionList : MonoBehaviour
{
    [SerializeField]
    private Button addButton;
    [SerializeField]
    private CustomEventTimeSection templateTimeSection;
    [SerializeField]
    [Space]
    private NoteTimeline timeline;
    [SerializeField]
    private TimelineLineDrawer lineDrawer;

    /// <summary>
    /// Rows created so far; they are reused or hidden, never destroyed.
    /// </summary>
    public List<CustomEventTimeSection> timeTriggerList = new List<CustomEventTimeSection>();

    public event Action OnPressedAdd;
    public event Action<int> OnPressedRemove;
    public event Action<int> OnPressedCurrentTimeStart;
    public event Action<int> OnPressedCurrentTimeEnd;

    private List<float> startTimeList;
    private List<float> endTimeList;

    private void Awake()
    {
        // The template stays hidden, so its clones also start hidden until UpdateList shows them.
        templateTimeSection.gameObject.SetActive(false);
        // Listeners already on the button are cleared, so one press raises OnPressedAdd once.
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
        lineDrawer.DrawTimelineLines(timeline, startTimeList);
        lineDrawer.DrawTimelineLines(timeline, endTimeList);

        // Pairs each start with the end at the same index, giving the span between them.
        var sectionList = startTimeList.Zip(endTimeList, (start, end) => (start, end)).ToList();

        lineDrawer.DrawTimelineSection(timeline, sectionList);
    }

    private void AddNew()
    {
        OnPressedAdd?.Invoke();
    }

    public void UpdateList(List<(float, float)> times)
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
            float timeStart = time.Item1;
            float timeEnd = time.Item2;

            timeTrigger.timeStart.text = timeStart.ToTime("00:00.000");
            timeTrigger.timeEnd.text = timeEnd.ToTime("00:00.000");

            // Copies the index so each closure raises its own row number; listeners are cleared
            // first because pooled rows keep those from earlier updates.
            int buttonIndex = i;
            timeTrigger.currentTimeButtonStart.onClick.RemoveAllListeners();
            timeTrigger.currentTimeButtonStart.onClick.AddListener(() => OnPressedCurrentTimeStart?.Invoke(buttonIndex));
            timeTrigger.currentTimeButtonEnd.onClick.RemoveAllListeners();
            timeTrigger.currentTimeButtonEnd.onClick.AddListener(() => OnPressedCurrentTimeEnd?.Invoke(buttonIndex));
            timeTrigger.removeButton.onClick.RemoveAllListeners();
            timeTrigger.removeButton.onClick.AddListener(() => OnPressedRemove?.Invoke(buttonIndex));
        }

        // Rows beyond the new count are hidden, e.g. 5 rows and 3 times hide rows 3 and 4.
        if (timeTriggerList.Count > times.Count)
        {
            for (int i = times.Count; i < timeTriggerList.Count; i++)
            {
                timeTriggerList[i].gameObject.SetActive(false);
            }
        }

        startTimeList = times.Select(time => time.Item1).ToList();
        endTimeList = times.Select(time => time.Item2).ToList();
    }

    private void InstantiateTimeTrigger()
    {
        // The clone is placed beside the template, under the same parent.
        var timeTrigger = Instantiate(templateTimeSection, templateTimeSection.transform.parent);
        timeTriggerList.Add(timeTrigger);
    }
}
