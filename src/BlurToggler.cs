/*
 * Shows or hides its own object to match the blur preference.
 */
using UnityEngine;

public class BlurToggler : MonoBehaviour
{
    void OnEnable()
    {
        Toggle(PlayerPreferences.Blur);
    }

    void Awake()
    {
        // The handler stays subscribed from Awake to OnDestroy because Toggle deactivates this
        // very object and must still be able to turn it back on.
        PlayerPreferences.OnBlurChanged += Toggle;
    }

    void OnDestroy()
    {
        PlayerPreferences.OnBlurChanged -= Toggle;
    }

    void Toggle(bool state)
    {
        gameObject.SetActive(state);
    }
}
