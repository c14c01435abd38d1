/*
 * Shows and hides a settings panel, either through its own toggle method or from anywhere through
 * the static SetOpen, which relies on the instance stored in Awake.
 */
using UnityEngine;

public class Settings : MonoBehaviour
{
    [SerializeField] GameObject settingsPanel;

    private static Settings instance;

    void Awake()
    {
        instance = this;
    }

    public static void SetOpen(bool open)
    {
        // Does nothing until some instance has run Awake. If several exist, the last one to wake
        // receives the call.
        if (instance != null)
            instance.settingsPanel.SetActive(open);
    }

    void Start()
    {
        settingsPanel.SetActive(false);
    }

    public void ToggleSettings()
    {
        settingsPanel.SetActive(!settingsPanel.activeSelf);
    }
}
