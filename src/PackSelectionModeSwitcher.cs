/*
 * Switches the menu between pack selection and custom songs. Each of the two buttons is scaled to
 * a selected or unselected size, and each of the two panels is opened or closed with scale tweens.
 * The GoTo methods change currentMode and call UpdateUI, which tweens both buttons and both panels
 * toward the state for that mode.
 */
using UnityEngine;
using UnityEngine.UI;

public class PackSelectionModeSwitcher : MonoBehaviour
{
    public enum SelectionMode
    {
        PackSelect,
        CustomSongs
    }

    public SelectionMode currentMode;

    [SerializeField] private Vector3 selectedScale;
    [SerializeField] private Vector3 unselectedScale;
    [SerializeField] private AutoTween scaleTween;
    [Space]
    [SerializeField] private Transform packSelectionPanel;
    [SerializeField] private Transform customSongsPanel;
    [SerializeField] private AutoTween panelScaleTween;
    [Space]
    [SerializeField] private Button packSelectButton;
    [SerializeField] private Button customSongsButton;

    /// <summary>
    /// Clones of the serialized tweens, so that the second button and the second panel each run on
    /// their own tween instance.
    /// </summary>
    private AutoTween secondScaleTween;
    private AutoTween secondPanelScaleTween;

    void Start()
    {
        secondScaleTween = scaleTween.Clone();
        secondPanelScaleTween = panelScaleTween.Clone();
        // Start then forces the pack panel on and the custom panel off, whatever the mode's tween
        // callbacks would do.
        UpdateUI();
        
        packSelectionPanel.gameObject.SetActive(true);
        customSongsPanel.gameObject.SetActive(false);
    }

    private void UpdateUI()
    {
        var packSelected = currentMode == SelectionMode.PackSelect;
        
        var packScale = packSelected ? selectedScale : unselectedScale;
        scaleTween.Play(packSelectButton.transform.LeanScale(packScale, scaleTween.time));
        // The selected mode's button is made non-interactable, so only the other mode can be
        // clicked.
        packSelectButton.interactable = !packSelected;
        
        var customSongsScale = !packSelected ? selectedScale : unselectedScale;
        secondScaleTween.Play(customSongsButton.transform.LeanScale(customSongsScale, scaleTween.time));
        customSongsButton.interactable = packSelected;
        
        // Panels collapse by scaling x to 0 and open to scale one.
        packScale = packSelected ? Vector3.one : new Vector3(0, 1, 1);
        customSongsScale = !packSelected ? Vector3.one : new Vector3(0, 1, 1);
        
        // A panel that is opening is activated when its tween starts, and a panel that is closing
        // is deactivated only when its tween completes, so the shrink stays visible.
        panelScaleTween.Play(packSelectionPanel.LeanScale(packScale, panelScaleTween.time))
            .setOnStart(() =>
            {
                if (packScale == Vector3.one)
                    packSelectionPanel.gameObject.SetActive(true);
            })
            .setOnComplete(() =>
            {
                if (packScale != Vector3.one)
                    packSelectionPanel.gameObject.SetActive(false);
            });
        
        secondPanelScaleTween.Play(customSongsPanel.LeanScale(customSongsScale, panelScaleTween.time))
            .setOnStart(() =>
            {
                if (customSongsScale == Vector3.one)
                    customSongsPanel.gameObject.SetActive(true);
            })
            .setOnComplete(() =>
            {
                if (customSongsScale != Vector3.one)
                    customSongsPanel.gameObject.SetActive(false);
            });
    }

    public void GoToPackSelect()
    {
        // Selecting the mode already active does nothing and starts no tweens.
        if (currentMode == SelectionMode.PackSelect)
        {
            return;
        }

        currentMode = SelectionMode.PackSelect;
        UpdateUI();
    }

    public void GoToCustomSongs()
    {
        if (currentMode == SelectionMode.CustomSongs)
        {
            return;
        }
        
        currentMode = SelectionMode.CustomSongs;
        UpdateUI();
    }
}
