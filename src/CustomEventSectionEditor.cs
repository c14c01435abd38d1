/*
 * Supplies the shared logic for editors whose event holds a list of timed sections. A subclass
 * exposes its sections through Sections and creates new ones in AddSection. This class turns the
 * section list's add, remove and set-start/end presses into edits that re-sort by start time and
 * redraw the list, so row i matches section i. Validation rejects an event with no sections and
 * builds its message from the event object's name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using UnityEngine;
using static Unity.VisualScripting.StringUtility;

public abstract class CustomEventSectionEditor<T> : CustomEventEditor<T> where T : CustomSongEvent
{
    [SerializeField]
    protected SongEditor songEditor;
    [SerializeField]
    protected CustomEventSectionList sectionList;

    protected abstract List<TimeSection> Sections { get; set; }

    protected virtual void OnEnable()
    {
        sectionList.OnPressedAdd += AddNew;
        sectionList.OnPressedRemove += RemoveAt;
        sectionList.OnPressedCurrentTimeStart += CurrentTimeStart;
        sectionList.OnPressedCurrentTimeEnd += CurrentTimeEnd;

        UpdateList();
    }

    protected virtual void OnDisable()
    {
        sectionList.OnPressedAdd -= AddNew;
        sectionList.OnPressedRemove -= RemoveAt;
        sectionList.OnPressedCurrentTimeStart -= CurrentTimeStart;
        sectionList.OnPressedCurrentTimeEnd -= CurrentTimeEnd;
    }

    protected abstract void AddSection(float startTime, float endTime);

    protected virtual void AddNew()
    {
        float startTime = songEditor.TimelineTime;
        // A new section spans 16 beats from the current time, e.g. with TimePerBeat 0.5 it ends 8
        // later.
        float endTime = songEditor.TimelineTime + songEditor.TimePerBeat * 16f;
        AddSection(startTime, endTime);
        Sort();
        UpdateList();
    }

    protected virtual void RemoveAt(int index)
    {
        // Sections returns a new list, so the removal only takes effect once the edited list is
        // assigned back.
        var sections = Sections;
        sections.RemoveAt(index);
        Sections = sections;

        Sort();
        UpdateList();
    }

    protected virtual void CurrentTimeStart(int index)
    {
        // The returned list holds the stored section objects, so setting the field changes the
        // target's section; the sort then moves it to its new place.
        Sections[index].startTime = songEditor.TimelineTime;
        Sort();
        UpdateList();
    }

    protected virtual void CurrentTimeEnd(int index)
    {
        Sections[index].endTime = songEditor.TimelineTime;
        Sort();
        UpdateList();
    }

    private void Sort()
    {
        Sections = Sections.OrderBy(section => section.startTime).ToList();
    }

    private List<(float, float)> TimeList()
    {
        return Sections.Select(section => (section.startTime, section.endTime)).ToList();
    }

    protected virtual void UpdateList()
    {
        sectionList.UpdateList(TimeList());
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        // Sections reads from target, so target is switched to the event being checked just long
        // enough to count its sections, then restored.
        T shown = target;
        target = (T)_target;
        int sectionCount = Sections.Count;
        target = shown;

        if (sectionCount <= 0)
        {
            string eventName = _target.name;
            // Builds a readable name, e.g. Template_FadeoutEvent(Clone) loses its 9-character
            // prefix and its clone suffix, then becomes Fadeout Event.
            if (eventName.StartsWith("Template_"))
            {
                eventName = eventName.Substring(9);
            }
            if (eventName.EndsWith("(Clone)"))
            {
                eventName = eventName.TrimEnd("(Clone)");
            }

            eventName = SplitCamelCase(eventName);

            errorMessage = $"{eventName} needs at least one section";

            return false;
        }

        return base.ValidateEvent(_target, out errorMessage);
    }

    /// <summary>
    /// The first pass splits a non-lowercase character from a following capital-and-lowercase pair
    /// (HTMLParser becomes HTML Parser); the second splits a lowercase letter from a following
    /// non-lowercase one (fadeOut becomes fade Out).
    /// </summary>
    public static string SplitCamelCase(string str)
    {
        return Regex.Replace(
            Regex.Replace(
                str,
                @"(\P{Ll})(\P{Ll}\p{Ll})",
                "$1 $2"
            ),
            @"(\p{Ll})(\P{Ll})",
            "$1 $2"
        );
    }
}
