/*
 * Binds one UI toggle to the GameModifiers flag chosen by modName. Awake sets the toggle from the
 * flag. ToggleMod writes the new state to the flag and recolours the icon. When two calls fall
 * within maxDoubleClickTime it also shows the mod's description in ModsPanel. It then raises the
 * static OnModsChanged, which counters and panels listen to.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class ModToggle : MonoBehaviour
{
    /// <summary>
    /// The event is static and shared by every ModToggle, so a change on any toggle notifies all
    /// subscribers.
    /// </summary>
    public static event Action OnModsChanged;

    /// <summary>
    /// Some names differ from their flags: SlowDown maps to Drowsy, SpeedUp to Rapid, Hard to Rough
    /// and Mirror to Reflection.
    /// </summary>
    public enum ModName
    {
        Auto, NoFail, SlowDown, SpeedUp,
        NoHold, Easy, Hard, Mirror
    }
    
    [SerializeField] 
    private ModName modName;
    [SerializeField] 
    private Image icon;
    [SerializeField] 
    private Color onColor, offColor;
    [SerializeField, Space] 
    private ModsPanel modsPanel;
    
    private float lastClickTime;
    [SerializeField] 
    private float maxDoubleClickTime = 0.25f;
    
    private void Awake()
    {
        var toggle = GetComponent<Toggle>();
        toggle.isOn = modName switch
        {
            ModName.Auto => GameModifiers.Auto,
            ModName.NoFail => GameModifiers.NoFail,
            ModName.SlowDown => GameModifiers.Drowsy,
            ModName.SpeedUp => GameModifiers.Rapid,
            ModName.NoHold => GameModifiers.NoHold,
            ModName.Easy => GameModifiers.Easy,
            ModName.Hard => GameModifiers.Rough,
            ModName.Mirror => GameModifiers.Reflection,
            _ => false
        };
    }
    
    public void ToggleMod(bool state)
    {
        switch (modName)
        {
            case ModName.Auto: GameModifiers.Auto = state; break;
            case ModName.NoFail:  GameModifiers.NoFail = state; break;
            case ModName.SlowDown: GameModifiers.Drowsy = state; break;
            case ModName.SpeedUp: GameModifiers.Rapid = state; break;
            case ModName.NoHold: GameModifiers.NoHold = state; break;
            case ModName.Easy: GameModifiers.Easy = state; break;
            case ModName.Hard: GameModifiers.Rough = state; break;
            case ModName.Mirror: GameModifiers.Reflection = state; break;
            default: throw new ArgumentOutOfRangeException();
        }

        icon.color = state ? onColor : offColor;

        // Two calls within maxDoubleClickTime, such as 0.2 s apart with the 0.25 default, open the
        // description. lastClickTime is updated after this check, so each call is compared with
        // the one before it.
        if (Mathf.Abs(Time.time - lastClickTime) < maxDoubleClickTime)
            ShowDescription();
        
        OnModsChanged?.Invoke();
        lastClickTime = Time.time;
    }

    private void ShowDescription()
    {
        string desc = modName switch
        {
            ModName.Auto => GameModifiers.AutoDescription,
            ModName.NoFail => GameModifiers.NoFailDescription,
            ModName.SlowDown => GameModifiers.DrowsyDescription,
            ModName.SpeedUp => GameModifiers.RapidDescription,
            ModName.NoHold => GameModifiers.NoHoldDescription,
            ModName.Easy => GameModifiers.EasyDescription,
            ModName.Hard => GameModifiers.RoughDescription,
            ModName.Mirror => GameModifiers.ReflectionDescription,
            _ => ""
        };
        modsPanel.ShowDescription(desc);
    }
}
