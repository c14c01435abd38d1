/*
 * Pairs tab buttons with tab panels by position and shows one panel at a time, marking the active
 * button with a background child. Start collects the buttons, their backgrounds and the panels,
 * wires each button and opens the first tab.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class SettingsTabs : MonoBehaviour
{
    [SerializeField] GameObject tabButtonsParent;
    [SerializeField] GameObject tabParent;
    [SerializeField] ScaleTween tabTween;

    Button[] buttons;
    GameObject[] buttonBackgrounds;
    GameObject[] tabs;

    void Start()
    {
        buttons = tabButtonsParent.GetComponentsInChildren<Button>(true);
        // Each button's second child is taken as its background, so every button needs at least
        // two children.
        buttonBackgrounds = buttons.Select(button => button.transform.GetChild(1).gameObject).ToArray();
        tabs = tabParent.transform.Cast<Transform>().Select(child => child.gameObject).ToArray();

        // With fewer panels than buttons, no listener is added and no tab is opened.
        if (tabs.Length < buttons.Length)
        {
            Debug.LogError("There are more buttons than tabs!");
            return;
        }

        for (int i = 0; i < buttons.Length; i++)
        {
            Button button = buttons[i];
            // Copied on each pass so every lambda keeps its own index instead of the shared loop
            // variable.
            int index = i;
            button.onClick.AddListener(() => EnableTab(index, true));
        }

        EnableTab(0);
    }

    void EnableTab(int index, bool scaleTab = false)
    {
        DisableAllTabs();
        tabs[index].SetActive(true);
        buttonBackgrounds[index].SetActive(true);
        // Only clicks pass scaleTab, so the first tab opens without the tween.
        if (scaleTab) tabTween.Scale(.1f, false);
    }

    void DisableAllTabs()
    {
        // Loops over the button count, so panels beyond that count are never hidden here.
        for (int i = 0; i < buttons.Length; i++)
        {
            tabs[i].SetActive(false);
            buttonBackgrounds[i].SetActive(false);
        }
    }
}
