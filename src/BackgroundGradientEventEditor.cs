/*
 * Edits a background color event's sine speed, its two end colors and its activation sections. The
 * inherited section list handles activations through the Sections property. The speed slider and
 * six channel sliders write to the target directly: speed is rounded and stored, and each channel
 * change rebuilds the target's gradient from the stored endpoints, then pushes both endpoints to
 * the preview image's material. Init must set the target before the component is enabled, since
 * enabling reads it.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class BackgroundGradientEventEditor : CustomEventSectionEditor<BackgroundColorSineWaveEvent>
{
    [SerializeField]
    private Slider speedSlider;
    [Space]
    [SerializeField]
    private Slider leftColorR;
    [SerializeField]
    private Slider leftColorG;
    [SerializeField]
    private Slider leftColorB;
    [Space]
    [SerializeField]
    private Slider rightColorR;
    [SerializeField]
    private Slider rightColorG;
    [SerializeField]
    private Slider rightColorB;
    [Space]
    [SerializeField]
    private Image gradientImage;
    private Material gradientMaterial;

    /// <summary>
    /// Endpoint colors are read back from the stored gradient at positions 0 and 1, so the gradient
    /// is the only place the two colors are kept.
    /// </summary>
    private Color LeftColor => target.colorGradient.Evaluate(0f);
    private Color RightColor => target.colorGradient.Evaluate(1f);

    protected override List<TimeSection> Sections
    {
        // Both accessors build new lists; the setter replaces the target's list with the sections
        // cast back to activations.
        get => target.activations.Cast<TimeSection>().ToList();
        set => target.activations = value.Cast<BackgroundColorSineWaveEvent.Activation>().ToList();
    }

    protected override void OnEnable()
    {
        base.OnEnable();

        // Slider values are set before the listeners are added, so loading stored values does not
        // fire the handlers and rewrite the gradient.
        speedSlider.value = target.sineSpeed;

        // Channels are stored in 0–1 but shown on a 0–255 scale, e.g. 0.5 shows as 127.5.
        leftColorR.value = LeftColor.r * 255f;
        leftColorG.value = LeftColor.g * 255f;
        leftColorB.value = LeftColor.b * 255f;

        rightColorR.value = RightColor.r * 255f;
        rightColorG.value = RightColor.g * 255f;
        rightColorB.value = RightColor.b * 255f;

        speedSlider.onValueChanged.AddListener(UpdateSpeed);

        leftColorR.onValueChanged.AddListener(UpdateColorLeftR);
        leftColorG.onValueChanged.AddListener(UpdateColorLeftG);
        leftColorB.onValueChanged.AddListener(UpdateColorLeftB);

        rightColorR.onValueChanged.AddListener(UpdateColorRightR);
        rightColorG.onValueChanged.AddListener(UpdateColorRightG);
        rightColorB.onValueChanged.AddListener(UpdateColorRightB);

        UpdateColorUI();
    }

    protected override void OnDisable()
    {
        base.OnDisable();

        speedSlider.onValueChanged.RemoveListener(UpdateSpeed);

        leftColorR.onValueChanged.RemoveListener(UpdateColorLeftR);
        leftColorG.onValueChanged.RemoveListener(UpdateColorLeftG);
        leftColorB.onValueChanged.RemoveListener(UpdateColorLeftB);

        rightColorR.onValueChanged.RemoveListener(UpdateColorRightR);
        rightColorG.onValueChanged.RemoveListener(UpdateColorRightG);
        rightColorB.onValueChanged.RemoveListener(UpdateColorRightB);
    }

    protected override void AddSection(float startTime, float endTime)
    {
        target.activations.Add(new BackgroundColorSineWaveEvent.Activation(startTime, endTime));
    }

    private void UpdateSpeed(float value)
    {
        // Speed is stored as a whole number, e.g. 2.6 becomes 3.
        target.sineSpeed = Mathf.Round(value);
    }

    private void UpdateColorLeftR(float value)
    {
        // Converts the slider back to 0–1 (128 gives about 0.502) and applies it to the stored
        // left color through WithR; the right color is passed on as stored.
        Color leftColor = LeftColor.WithR(value / 255f);
        UpdateGradient(leftColor, RightColor);
        UpdateColorUI();
    }

    private void UpdateColorLeftG(float value)
    {
        Color leftColor = LeftColor.WithG(value / 255f);
        UpdateGradient(leftColor, RightColor);
        UpdateColorUI();
    }

    private void UpdateColorLeftB(float value)
    {
        Color leftColor = LeftColor.WithB(value / 255f);
        UpdateGradient(leftColor, RightColor);
        UpdateColorUI();
    }

    private void UpdateColorRightR(float value)
    {
        Color rightColor = RightColor.WithR(value / 255f);
        UpdateGradient(LeftColor, rightColor);
        UpdateColorUI();
    }
    private void UpdateColorRightG(float value)
    {
        Color rightColor = RightColor.WithG(value / 255f);
        UpdateGradient(LeftColor, rightColor);
        UpdateColorUI();
    }
    private void UpdateColorRightB(float value)
    {
        Color rightColor = RightColor.WithB(value / 255f);
        UpdateGradient(LeftColor, rightColor);
        UpdateColorUI();
    }

    /// <summary>
    /// Replaces the target's gradient with a new one holding exactly two color keys, at 0 and 1,
    /// and full alpha at both ends; any other keys in the old gradient are dropped.
    /// </summary>
    private void UpdateGradient(Color leftColor, Color rightColor)
    {
        Gradient gradient = new Gradient();
        GradientColorKey[] colorKeys = new GradientColorKey[2]
        {
            new GradientColorKey(leftColor, 0f),
            new GradientColorKey(rightColor, 1f)
        };
        GradientAlphaKey[] alphaKeys = new GradientAlphaKey[2]
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        gradient.SetKeys(colorKeys, alphaKeys);

        target.colorGradient = gradient;
    }

    private void UpdateColorUI()
    {
        // Writes both endpoints to named color properties on the image's material, so the preview
        // follows the stored gradient.
        gradientImage.material.SetColor("ColorLeft", LeftColor);
        gradientImage.material.SetColor("ColorRight", RightColor);
    }
}
