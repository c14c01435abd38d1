/*
 * Edits a fadeout event: its sections through the inherited section list, two event-wide
 * opacities, and a flash duration slider in each section row. The row sliders are rebound after
 * every list update, because rows are reused and the section order may have changed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FadeoutEventEditor : CustomEventSectionEditor<FadeoutEvent>
{
    [SerializeField]
    private Slider fadeOpacitySlider;
    [SerializeField]
    private Slider flashOpacitySlider;

    protected override List<TimeSection> Sections
    {
        get => target.fadeouts.Cast<TimeSection>().ToList();
        set => target.fadeouts = value.Cast<FadeoutEvent.Fadeout>().ToList();
    }

    protected override void AddSection(float startTime, float endTime)
    {
        target.fadeouts.Add(new FadeoutEvent.Fadeout(startTime, endTime));
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Opacities use a 0–1 range and are rounded to two decimals when stored, e.g. 0.456
        // becomes 0.46.
        fadeOpacitySlider.maxValue = 1f;
        flashOpacitySlider.maxValue = 1f;

        fadeOpacitySlider.value = target.maxOpacity;
        flashOpacitySlider.value = target.flashOpacity;

        fadeOpacitySlider.onValueChanged.AddListener(UpdateFadeOpacity);
        flashOpacitySlider.onValueChanged.AddListener(UpdateFlashOpacity);
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        fadeOpacitySlider.onValueChanged.RemoveListener(UpdateFadeOpacity);
        flashOpacitySlider.onValueChanged.RemoveListener(UpdateFlashOpacity);
    }

    private void UpdateFadeOpacity(float value)
    {
        target.maxOpacity = Mathf.Round(value * 100f) / 100f;
    }

    private void UpdateFlashOpacity(float value)
    {
        target.flashOpacity = Mathf.Round(value * 100f) / 100f;
    }

    protected override void UpdateList()
    {
        // The base call creates and shows the rows first, so row i exists and matches fadeouts[i]
        // in sorted order.
        base.UpdateList();

        for (int i = 0; i < target.fadeouts.Count; i++)
        {
            var slider = sectionList.timeTriggerList[i].GetComponentInChildren<Slider>();
            // Listeners are cleared before the value is set, so loading it doesn't fire a closure
            // from an earlier binding.
            slider.onValueChanged.RemoveAllListeners();
            slider.GetComponentInChildren<SliderText>().OnEnable();
            // The maximum is raised before the value is set, so durations up to 10 aren't clamped
            // to the slider's previous maximum.
            slider.maxValue = 10f;
            slider.value = target.fadeouts[i].flashDuration;
            int index = i;
            slider.onValueChanged.AddListener((float val) => UpdateFlashDuration(index, val));
        }
    }

    private void UpdateFlashDuration(int index, float value)
    {
        target.fadeouts[index].flashDuration = Mathf.Round(value * 100f) / 100f;
    }
}
