using UnityEngine;

public class GraphicsSettingsApplier : MonoBehaviour
{
    [SerializeField] Vector2 minMaxMobileRes;
    
    float minFactor;
    float maxFactor;

    void Start()
    {
        minFactor = minMaxMobileRes.x / minMaxMobileRes.y;
        maxFactor = 1;
        UpdateMobileResolution(PlayerPreferences.MobileResolutionScale);
    }

    void OnEnable()
    {
        PlayerPreferences.OnMobileResolutionScaleChanged += UpdateMobileResolution;
    }

    void OnDisable()
    {
        PlayerPreferences.OnMobileResolutionScaleChanged -= UpdateMobileResolution;
    }

    void UpdateMobileResolution(int newRes)
    {
        float factor = Mathf.InverseLerp(minMaxMobileRes.x, minMaxMobileRes.y, newRes);
        QualitySettings.resolutionScalingFixedDPIFactor = Mathf.Lerp(minFactor, maxFactor, factor);
    }
}
