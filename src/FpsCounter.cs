/*
 * Shows or hides the referenced counter object to match the show-FPS preference, at Start and on
 * each change event.
 */
using UnityEngine;

public class FpsCounter : MonoBehaviour
{
    [SerializeField] GameObject counter;

    void Start()
    {
        ToggleCounter(PlayerPreferences.ShowFps);
    }

    void OnEnable()
    {
        PlayerPreferences.OnShowFpsChanged += ToggleCounter;
    }

    void OnDisable()
    {
        PlayerPreferences.OnShowFpsChanged -= ToggleCounter;
    }

    void ToggleCounter(bool state)
    {
        counter.SetActive(state);
    }
}
