/*
 * Adapts HiddenNotesEvent to the shared section editor: Sections exposes hiddenSections as
 * TimeSection objects and casts them back on set, and AddSection appends a new HiddenSection.
 */
using System.Linq;

public class HiddenNotesEventEditor : CustomEventSectionEditor<HiddenNotesEvent>
{
    protected override System.Collections.Generic.List<TimeSection> Sections
    {
        get => target.hiddenSections.Cast<TimeSection>().ToList();
        set => target.hiddenSections = value.Cast<HiddenNotesEvent.HiddenSection>().ToList();
    }
    protected override void AddSection(float startTime, float endTime) => target.hiddenSections.Add(new HiddenNotesEvent.HiddenSection(startTime, endTime));
}
