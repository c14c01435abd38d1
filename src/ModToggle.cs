using System;
using UnityEngine;
using UnityEngine.UI;

public class ModToggle : MonoBehaviour
{
    public static event Action OnModsChanged;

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
            ModName.Auto => GameMods.Auto,
            ModName.NoFail => GameMods.NoFail,
            ModName.SlowDown => GameMods.SlowDown,
            ModName.SpeedUp => GameMods.SpeedUp,
            ModName.NoHold => GameMods.NoHold,
            ModName.Easy => GameMods.Easy,
            ModName.Hard => GameMods.Hard,
            ModName.Mirror => GameMods.Mirror,
            _ => false
        };
    }
    
    public void ToggleMod(bool state)
    {
        switch (modName)
        {
            case ModName.Auto: GameMods.Auto = state; break;
            case ModName.NoFail:  GameMods.NoFail = state; break;
            case ModName.SlowDown: GameMods.SlowDown = state; break;
            case ModName.SpeedUp: GameMods.SpeedUp = state; break;
            case ModName.NoHold: GameMods.NoHold = state; break;
            case ModName.Easy: GameMods.Easy = state; break;
            case ModName.Hard: GameMods.Hard = state; break;
            case ModName.Mirror: GameMods.Mirror = state; break;
            default: throw new ArgumentOutOfRangeException();
        }

        icon.color = state ? onColor : offColor;

        if (Mathf.Abs(Time.time - lastClickTime) < maxDoubleClickTime)
            ShowDescription();
        
        OnModsChanged?.Invoke();
        lastClickTime = Time.time;
    }

    private void ShowDescription()
    {
        string desc = modName switch
        {
            ModName.Auto => GameMods.AutoDescription,
            ModName.NoFail => GameMods.NoFailDescription,
            ModName.SlowDown => GameMods.SlowDownDescription,
            ModName.SpeedUp => GameMods.SpeedUpDescription,
            ModName.NoHold => GameMods.NoHoldDescription,
            ModName.Easy => GameMods.EasyDescription,
            ModName.Hard => GameMods.HardDescription,
            ModName.Mirror => GameMods.MirrorDescription,
            _ => ""
        };
        modsPanel.ShowDescription(desc);
    }
}
