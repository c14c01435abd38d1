/*
 * Switches the CanvasScaler between matching width and matching height from the screen aspect
 * ratio, at start and whenever the resolution dropdown reports a change, and unsubscribes on
 * destroy.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(CanvasScaler))]
public class CanvasScaleModeSwitcher : MonoBehaviour
{
    [SerializeField] private float bottomAspectRatioThreshold = 4f / 3f;
    [SerializeField] private float topAspectRatioThreshold = 20f / 9f;

    private CanvasScaler scaler;

    void Start()
    {
        scaler = GetComponent<CanvasScaler>();

        SetScaleMode();

        ResolutionDropdown.OnResolutionChanged += SetScaleMode;
    }

    void OnDestroy()
    {
        ResolutionDropdown.OnResolutionChanged -= SetScaleMode;
    }

    private void SetScaleMode()
    {
        float aspectRatio = (float)Screen.width / Screen.height;
        // Ratios at or below 4:3 or at or above 20:9 match height (1); 16:9 ≈ 1.78 falls between
        // and matches width (0).
        scaler.matchWidthOrHeight = aspectRatio <= bottomAspectRatioThreshold || aspectRatio >= topAspectRatioThreshold
            ? 1 : 0;
    }

}
