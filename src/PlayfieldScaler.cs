/*
 * Sizes this object's transform from the playfield scale preference and keeps the latest value in
 * a static field that other code can read without an instance.
 */
using UnityEngine;

public class PlayfieldScaler : MonoBehaviour
{
    public static float currentScale;

    void Start()
    {
        currentScale = PlayerPreferences.PlayfieldScale;
        Scale(currentScale);
    }

    void OnEnable()
    {
        PlayerPreferences.OnPlayfieldScaleChanged += Scale;
    }

    void OnDisable()
    {
        PlayerPreferences.OnPlayfieldScaleChanged -= Scale;
    }

    void Scale(float newScale)
    {
        currentScale = newScale;
        // The z component is held at 1 whatever the scale.
        transform.localScale = newScale.ToVector3().WithZ(1);
    }
}
