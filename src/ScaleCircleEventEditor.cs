/*
 * Edits a ScaleCirclesEvent: a list of trigger times, each scaling toward the left or right side,
 * plus shared controls for the maximum scale, the tween duration and the ease type. The times list
 * adds, removes and retimes triggers at the playhead; each change re-sorts by time and rebuilds
 * the rows, and UpdateList rewires each row's two toggles to its current index. OnEnable loads the
 * controls before attaching listeners, and OnDisable detaches the same ones.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class ScaleCircleEventEditor : CustomEventEditor<ScaleCirclesEvent>
{
    [SerializeField]
    private SongEditor songEditor;

    [SerializeField]
    private CustomEventTimesList timesList;

    [Space]
    [SerializeField]
    private Slider scaleSlider;

    [SerializeField]
    private Slider durationSlider;

    [SerializeField]
    private TMP_Dropdown easeDropdown;

    [Space]
    [SerializeField]
    private Sprite selectedSprite;

    private List<float> TimeList()
    {
        return target.scaleTimes
            .Select(a => a.time).ToList();
    }

    private void OnEnable()
    {
        timesList.OnPressedAdd += AddNew;
        timesList.OnPressedRemove += RemoveAt;
        timesList.OnPressedCurrentTime += CurrentTimeAt;

        UpdateList();

        // Scale can be set from 0.2 to 2 and the duration up to 10.
        scaleSlider.maxValue = 2.0f;
        scaleSlider.minValue = 0.2f;

        durationSlider.maxValue = 10.0f;

        // Values are loaded before the listeners below are attached, so filling the controls
        // doesn't write back into the target.
        scaleSlider.value = target.maxScale.x;
        durationSlider.value = target.scaleTween.time;
        easeDropdown.value = LeanTypeToIndex(target.scaleTween.type);

        scaleSlider.onValueChanged.AddListener(UpdateScale);
        durationSlider.onValueChanged.AddListener(UpdateDuration);
        easeDropdown.onValueChanged.AddListener(UpdateEaseType);
    }

    private void OnDisable()
    {
        timesList.OnPressedAdd -= AddNew;
        timesList.OnPressedRemove -= RemoveAt;
        timesList.OnPressedCurrentTime -= CurrentTimeAt;

        scaleSlider.onValueChanged.RemoveListener(UpdateScale);
        durationSlider.onValueChanged.RemoveListener(UpdateDuration);
        easeDropdown.onValueChanged.RemoveListener(UpdateEaseType);
    }

    private void AddNew()
    {
        // New triggers start at the playhead on the Left side.
        target.scaleTimes.Add(new ScaleCirclesEvent.ScaleEvent(songEditor.TimelineTime, ScaleCirclesEvent.Side.Left));

        Sort();
        UpdateList();
    }

    private void RemoveAt(int index)
    {
        target.scaleTimes.RemoveAt(index);

        Sort();
        UpdateList();
    }

    private void CurrentTimeAt(int index)
    {
        target.scaleTimes[index].time = songEditor.TimelineTime;

        Sort();
        UpdateList();
    }

    private void Sort()
    {
        target.scaleTimes = target.scaleTimes.OrderBy(a => a.time).ToList();
    }

    private void UpdateList()
    {
        timesList.UpdateList(TimeList());

        for (int i = 0; i < target.scaleTimes.Count; i++)
        {
            // Each row must hold at least two Toggle children, the first for left and the second
            // for right.
            var toggles = timesList.timeTriggerList[i].GetComponentsInChildren<Toggle>();
            var leftToggle = toggles[0];
            var rightToggle = toggles[1];
            var leftSprite = leftToggle.GetComponent<Image>();
            var rightSprite = rightToggle.GetComponent<Image>();
            int index = i;

            leftToggle.onValueChanged.RemoveAllListeners();
            rightToggle.onValueChanged.RemoveAllListeners();
            // Switching a toggle on sets the side; switching it off only changes its look.
            leftToggle.onValueChanged.AddListener((bool val) =>
            {
                UpdateSprite(leftSprite, val);
                if (val) UpdateScaleSide(index, true);
            });
            rightToggle.onValueChanged.AddListener((bool val) =>
            {
                UpdateSprite(rightSprite, val);
                if (val) UpdateScaleSide(index, false);
            });

            // Only the sprites are set from the stored side here; the toggles' own on state is
            // left as it is.
            var scaleLeft = target.scaleTimes[i].side == ScaleCirclesEvent.Side.Left;
            UpdateSprite(leftSprite, scaleLeft);
            UpdateSprite(rightSprite, !scaleLeft);
        }
    }

    private void UpdateScaleSide(int index, bool left)
    {
        target.scaleTimes[index].side = left ? ScaleCirclesEvent.Side.Left : ScaleCirclesEvent.Side.Right;
    }

    private void UpdateScale(float value)
    {
        // Rounded to three decimals, e.g. 1.23456 becomes 1.235, and z is forced to 1.
        value = Mathf.Round(value * 1000) / 1000.0f;
        target.maxScale = value.ToVector3().WithZ(1f);
    }

    private void UpdateDuration(float value)
    {
        // Rounded to two decimals, e.g. 0.256 becomes 0.26.
        value = Mathf.Round(value * 100) / 100.0f;
        target.scaleTween.time = value;
    }

    /// <summary>
    /// Dropdown indices 0 to 3 map to linear, easeInQuart, easeOutQuart and easeInOutQuart; any
    /// other index falls back to linear.
    /// </summary>
    private LeanTweenType IndexToLeanType(int index)
    {
        return index switch
        {
            0 => LeanTweenType.linear,
            1 => LeanTweenType.easeInQuart,
            2 => LeanTweenType.easeOutQuart,
            3 => LeanTweenType.easeInOutQuart,
            _ => LeanTweenType.linear,
        };
    }

    /// <summary>
    /// Inverse of IndexToLeanType; any other ease shows as index 0, and the stored type stays
    /// unchanged until the dropdown is changed.
    /// </summary>
    private int LeanTypeToIndex(LeanTweenType type)
    {
        return type switch
        {
            LeanTweenType.linear => 0,
            LeanTweenType.easeInQuart => 1,
            LeanTweenType.easeOutQuart => 2,
            LeanTweenType.easeInOutQuart => 3,
            _ => 0,
        };
    }

    private void UpdateEaseType(int value)
    {
        target.scaleTween.type = IndexToLeanType(value);
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        var e = _target as ScaleCirclesEvent;

        // A scale event with no triggers is rejected before the base checks run.
        if (e.scaleTimes.Count <= 0)
        {
            errorMessage = "Scale circles event needs at least one trigger";

            return false;
        }

        return base.ValidateEvent(_target, out errorMessage);
    }

    private void UpdateSprite(Image sprite, bool val)
    {
        // Selected shows black text over selectedSprite; unselected shows white text and clears
        // the override so the Image's own sprite returns.
        sprite.GetComponentInChildren<TextMeshProUGUI>().color = val ? Color.black : Color.white;
        sprite.overrideSprite = val ? selectedSprite : null;
    }
}
