/*
 * Binds an editor panel to a FlashEvent: the times list adds, removes and retimes flashes at the
 * playhead, and sliders set the shared opacity, one duration applied to every flash, and an RGB
 * color previewed on an image. OnEnable subscribes every handler and loads the controls from the
 * target, and OnDisable removes the same handlers. Each list edit re-sorts the flashes by time
 * before refreshing the list, so the row indices the list passes back match the sorted order.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class FlashEventEditor : CustomEventEditor<FlashEvent>
{
    [SerializeField]
    private SongEditor songEditor;

    [SerializeField]
    private CustomEventTimesList timesList;

    [Space]
    [SerializeField]
    private Slider opacitySlider;

    [SerializeField]
    private Slider durationSlider;

    [Space]
    [SerializeField]
    private Slider rSlider;
    [SerializeField]
    private Slider gSlider;
    [SerializeField]
    private Slider bSlider;

    [SerializeField]
    private Image colorImage;

    private List<float> TimeList()
    {
        return target.flashes.Select(flash => flash.time).ToList();
    }

    private void OnEnable()
    {
        timesList.OnPressedAdd += AddNew;
        timesList.OnPressedRemove += RemoveAt;
        timesList.OnPressedCurrentTime += CurrentTimeAt;

        UpdateList();

        opacitySlider.maxValue = 1.0f;
        durationSlider.maxValue = 10.0f;

        opacitySlider.value = target.flashOpacity;
        opacitySlider.onValueChanged.AddListener(UpdateFlashOpacity);

        // Because every flash shares one duration, the first flash stands for all; with no flashes
        // the slider starts at 0.25.
        durationSlider.value = target.flashes.Count > 0 ? target.flashes[0].flashDuration : 0.25f;
        durationSlider.onValueChanged.AddListener(UpdateFlashDuration);

        rSlider.onValueChanged.AddListener(UpdateColorR);
        gSlider.onValueChanged.AddListener(UpdateColorG);
        bSlider.onValueChanged.AddListener(UpdateColorB);
        // Runs after the color listeners are attached, so any slider it moves also reports back
        // through the color handlers.
        UpdateColorUI();
    }

    private void OnDisable()
    {
        timesList.OnPressedAdd -= AddNew;
        timesList.OnPressedRemove -= RemoveAt;
        timesList.OnPressedCurrentTime -= CurrentTimeAt;

        opacitySlider.onValueChanged.RemoveListener(UpdateFlashOpacity);
        durationSlider.onValueChanged.RemoveListener(UpdateFlashDuration);

        rSlider.onValueChanged.RemoveListener(UpdateColorR);
        gSlider.onValueChanged.RemoveListener(UpdateColorG);
        bSlider.onValueChanged.RemoveListener(UpdateColorB);

    }

    private void AddNew()
    {
        target.flashes.Add(new FlashEvent.Flash() { time = songEditor.TimelineTime });

        // Rewrites the duration of every flash, not only the new one, to the slider's rounded
        // value.
        UpdateFlashDuration(durationSlider.value);
        Sort();
        UpdateList();
    }

    private void RemoveAt(int index)
    {
        target.flashes.RemoveAt(index);

        Sort();
        UpdateList();
    }

    private void CurrentTimeAt(int index)
    {
        target.flashes[index].time = songEditor.TimelineTime;

        Sort();
        UpdateList();
    }

    private void Sort()
    {
        // Replaces the list with a new sorted list instead of sorting in place.
        target.flashes = target.flashes.OrderBy(flash => flash.time).ToList();
    }

    private void UpdateList()
    {
        timesList.UpdateList(TimeList());
    }

    private void UpdateFlashOpacity(float value)
    {
        // Rounded to three decimals, e.g. 0.61234 becomes 0.612.
        target.flashOpacity = Mathf.Round(value * 1000) / 1000.0f;
    }

    private void UpdateFlashDuration(float value)
    {
        foreach (var flash in target.flashes)
        {
            // Rounded to two decimals, e.g. 0.256 becomes 0.26.
            flash.flashDuration = Mathf.Round(value * 100) / 100.0f;
        }
    }

    private void UpdateColorR(float value)
    {
        // Slider values are divided by 255, so 255 gives a full channel of 1 and 128 gives about
        // 0.502.
        target.color.r = value / 255.0f;
        UpdateColorUI();
    }

    private void UpdateColorG(float value)
    {
        target.color.g = value / 255.0f;
        UpdateColorUI();
    }

    private void UpdateColorB(float value)
    {
        target.color.b = value / 255.0f;
        UpdateColorUI();
    }

    /// <summary>
    /// Every call here leaves fromSlider false, so after the preview updates the sliders are reset
    /// from target.color.
    /// </summary>
    private void UpdateColorUI(bool fromSlider = false)
    {
        colorImage.color = target.color;

        if (fromSlider) return;

        rSlider.value = target.color.r * 255;
        gSlider.value = target.color.g * 255;
        bSlider.value = target.color.b * 255;
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        var e = _target as FlashEvent;

        // A flash event with no triggers is rejected before the base checks run.
        if (e.flashes.Count <= 0)
        {
            errorMessage = "Flash event needs at least one trigger";

            return false;
        }

        return base.ValidateEvent(_target, out errorMessage);
    }
}
