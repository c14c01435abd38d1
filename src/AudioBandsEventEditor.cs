/*
 * Editor panel for an AudioVisualizerEvent. It exposes the event's fades to the shared
 * section-editor base as time sections. While enabled, it also binds a slider to the duration of
 * the event's appear tween.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;

public class AudioBandsEventEditor : CustomEventSectionEditor<AudioVisualizerEvent>
{
    [SerializeField]
    private Slider appearTimeSlider;

    /// <summary>
    /// Maps between the typed Fade list and TimeSection. Items written back must be Fades, or the
    /// cast fails.
    /// </summary>
    protected override List<TimeSection> Sections
    {
        get
        {
            return target.fades.Cast<TimeSection>().ToList();
        }

        set
        {
            target.fades = value.Cast<AudioVisualizerEvent.Fade>().ToList();
        }
    }

    protected override void AddSection(float startTime, float endTime)
    {
        target.fades.Add(new AudioVisualizerEvent.Fade(startTime, endTime));
    }

    protected override void OnEnable()
    {
        base.OnEnable();
        // Appear time is edited from 0 to 10.
        appearTimeSlider.maxValue = 10;
        appearTimeSlider.value = target.appearTween.time;
        appearTimeSlider.onValueChanged.AddListener(ChangeAppearTime);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        appearTimeSlider.onValueChanged.RemoveListener(ChangeAppearTime);
    }

    private void ChangeAppearTime(float value)
    {
        // Rounds to one decimal, so 2.46 is stored as 2.5.
        target.appearTween.time = Mathf.Round(value * 10f) / 10f;
    }
}
