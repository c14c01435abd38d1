/*
 * Fills a dropdown with a fixed list of window resolutions, selects the entry that matches the
 * current window size and resizes the screen when the player picks another. Start builds the list
 * and the options before attaching SetResolution, so the initial selection does not reach it.
 * Every change then raises OnResolutionChanged.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using TMPro;
using System.Linq;

public class ResolutionDropdown : MonoBehaviour
{
    public static event Action OnResolutionChanged;

    Resolution[] resolutions;
    public TMP_Dropdown dropdownMenu;

    void Start()
    {
        // the window's size: in a window, currentResolution is the desktop's
        Resolution currentRes = Resolution(Screen.width, Screen.height, Screen.currentResolution.refreshRate);
        GetResolutions(Screen.currentResolution.refreshRate);

        // The dropdown must start with one option at index 0. Each pass renames option i and, on
        // every entry except the last, appends a copy for the next pass to rename, ending with one
        // option per resolution in list order.
        for (int i = 0; i < resolutions.Length; i++)
        {
            dropdownMenu.options[i].text = ResToString(resolutions[i]);

            if (i < resolutions.Length - 1)
            {
                dropdownMenu.options.Add(new TMP_Dropdown.OptionData(dropdownMenu.options[i].text));
            }
        }

        // IndexOf compares whole Resolution structs, which is why currentRes carries the same
        // refresh rate as every list entry. A window size that is not in the list gives -1.
        dropdownMenu.value = resolutions.ToList().IndexOf(currentRes);
        dropdownMenu.RefreshShownValue();
        dropdownMenu.onValueChanged.AddListener(SetResolution);
    }

    void GetResolutions(int refreshRate)
    {
        // Every entry uses the monitor's current refresh rate, and the list order is the dropdown
        // order.
        resolutions = new Resolution[]
        {
            Resolution(640, 480, refreshRate),
            Resolution(720, 400, refreshRate),
            Resolution(720, 480, refreshRate),
            Resolution(720, 576, refreshRate),
            Resolution(800, 600, refreshRate),
            Resolution(1024, 768, refreshRate),
            Resolution(1128, 634, refreshRate),
            Resolution(1152, 864, refreshRate),
            Resolution(1152, 872, refreshRate),
            Resolution(1280, 720, refreshRate),
            Resolution(1280, 1024, refreshRate),
            Resolution(1366, 768, refreshRate),
            Resolution(1440, 900, refreshRate),
            Resolution(1600, 900, refreshRate),
            Resolution(1600, 1200, refreshRate),
            Resolution(1680, 1050, refreshRate),
            Resolution(1760, 990, refreshRate),
            Resolution(1920, 1080, refreshRate),
            Resolution(2560, 1080, refreshRate),
            Resolution(2560, 1600, refreshRate),
            Resolution(2560, 1440, refreshRate),
            Resolution(3440, 1440, refreshRate),
            Resolution(3840, 2160, refreshRate)
        };
    }

    Resolution Resolution(int width, int height, int refreshRate)
    {
        return new Resolution
        {
            width = width,
            height = height,
            refreshRate = refreshRate
        };
    }

    static string ResToString(Resolution res)
    {
        return res.width + " x " + res.height;
    }

    void SetResolution(int value)
    {
        // value indexes resolutions directly, which holds because the options were added in the
        // same order. The current fullscreen mode is kept.
        Screen.SetResolution(resolutions[value].width, resolutions[value].height, Screen.fullScreenMode);
        OnResolutionChanged?.Invoke();
    }

    void LogResolutions()
    {
        // Writes each resolution the display reports to the log.
        foreach (var res in Screen.resolutions)
        {
            Debug.Log(res);
        }
    }
}
