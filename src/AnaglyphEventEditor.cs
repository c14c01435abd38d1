/*
 * Editor panel for an AnaglyphSpawnerEvent. It exposes the event's sections to the shared
 * section-editor base through the Sections property and AddSection. While enabled, it also binds a
 * slider to the event's maxStrength.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class AnaglyphEventEditor : CustomEventSectionEditor<AnaglyphSpawnerEvent>
{
    [SerializeField]
    private Slider maxStrengthSlider;

    /// <summary>
    /// Converts between the event's typed Section list and the base class's TimeSection list. Every
    /// item written back must be a Section, or the cast fails.
    /// </summary>
    protected override List<TimeSection> Sections
    {
        get
        {
            return target.sections.Cast<TimeSection>().ToList();
        }

        set
        {
            target.sections = value.Cast<AnaglyphSpawnerEvent.Section>().ToList();
        }
    }

    protected override void AddSection(float startTime, float endTime)
    {
        target.sections.Add(new AnaglyphSpawnerEvent.Section(startTime, endTime));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Strength is edited on a 0 to 1 range.
        maxStrengthSlider.maxValue = 1;
        maxStrengthSlider.value = target.maxStrength;
        maxStrengthSlider.onValueChanged.AddListener(ChangeMaxStrength);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        maxStrengthSlider.onValueChanged.RemoveListener(ChangeMaxStrength);
    }

    private void ChangeMaxStrength(float value)
    {
        // Rounds to two decimals, so 0.0837 is stored as 0.08.
        target.maxStrength = Mathf.Round(value * 100f) / 100f;
    }
}
