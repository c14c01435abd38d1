/*
 * Applies the stored mobile resolution scale, frame-rate cap and vsync count to Unity's quality
 * and application settings, once at Start and again on each change event.
 */
using UnityEngine;

public class GraphicsSettingsApplier : MonoBehaviour
{
    [SerializeField] Vector2 minMaxMobileRes;
    
    float minFactor;
    float maxFactor;

    void Start()
    {
        // minFactor has to be set before the first resolution update. With bounds of (150, 450) it
        // is 1/3.
        minFactor = minMaxMobileRes.x / minMaxMobileRes.y;
        maxFactor = 1;
        UpdateMobileResolution(PlayerPreferences.MobileResolutionScale);
        UpdateFpsLimit(PlayerPreferences.FpsLimit);
        UpdateVsyncCount(PlayerPreferences.VsyncCount);
    }

    void OnEnable()
    {
        PlayerPreferences.OnMobileResolutionScaleChanged += UpdateMobileResolution;
        PlayerPreferences.OnFpsLimitChanged += UpdateFpsLimit;
        PlayerPreferences.OnVsyncCountChanged += UpdateVsyncCount;
    }

    void OnDisable()
    {
        PlayerPreferences.OnMobileResolutionScaleChanged -= UpdateMobileResolution;
        PlayerPreferences.OnFpsLimitChanged -= UpdateFpsLimit;
        PlayerPreferences.OnVsyncCountChanged -= UpdateVsyncCount;
    }

    void UpdateMobileResolution(int newRes)
    {
        // The value becomes a 0–1 position between the bounds, clamped outside them, and is then
        // lerped from minFactor to 1. This works out to newRes divided by the upper bound: with
        // (150, 450) and 300, the position is 0.5 and the DPI factor is 2/3.
        float factor = Mathf.InverseLerp(minMaxMobileRes.x, minMaxMobileRes.y, newRes);
        QualitySettings.resolutionScalingFixedDPIFactor = Mathf.Lerp(minFactor, maxFactor, factor);
    }

    void UpdateFpsLimit(int fpsLimit)
    {
        Application.targetFrameRate = fpsLimit;
    }

    void UpdateVsyncCount(int vsyncCount)
    {
        // While this is above 0, Unity ignores targetFrameRate, so vsync takes precedence over the
        // cap.
        QualitySettings.vSyncCount = vsyncCount;
    }
}
