/*
 * Shows the number of active modifiers. It refreshes on enable and on every
 * ModToggle.OnModsChanged while enabled.
 */
using TMPro;
using UnityEngine;

public class ModsCounter : MonoBehaviour
{
    [SerializeField] 
    private TextMeshProUGUI modCountText;
    
    private void OnEnable()
    {
        UpdateUI();
        ModToggle.OnModsChanged += UpdateUI;
    }

    private void OnDisable()
    {
        ModToggle.OnModsChanged -= UpdateUI;
    }

    private void UpdateUI()
    {
        modCountText.text = GameModifiers.CountActive().ToString();
    }
}
