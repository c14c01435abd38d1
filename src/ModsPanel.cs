/*
 * Opens and closes the modifiers panel with scale tweens, and shows the score multiplier and mod
 * descriptions. Opening grows the panel from startScale in X and then Y, and pops in each mod
 * toggle after a staggered delay. Closing shrinks the panel to zero, and only when that tween
 * completes does it clear open and deactivate the object. The closing flag blocks both opening and
 * a second close while the shrink runs, and any menu screen change closes the panel.
 */
using TMPro;
using UnityEngine;
using UnityTemplateProjects;

public class ModsPanel : MonoBehaviour
{
    [SerializeField] 
    private MainMenu menu;
    [SerializeField] 
    private TextMeshProUGUI scoreMultText;

    [SerializeField] 
    private AutoTween scaleTweenX;
    [SerializeField] 
    private AutoTween scaleTweenY;
    [SerializeField] 
    private float tweenDelay;
    
    [SerializeField] 
    private AutoTween scaleDownTween;

    [SerializeField, Space] 
    private Transform[] modToggles;

    [SerializeField, Space] 
    private Vector3 startScale = Vector3.one;
    [SerializeField]
    private float modsTweenDelay = 0.6f;
    [SerializeField]
    private float modsTweenDelayBetween = 0.05f;
    [SerializeField] 
    private AutoTween modsTween;
    
    [SerializeField, Space] 
    private GameObject descriptionPanel;
    [SerializeField] 
    private TextMeshProUGUI descriptionText;

    
    /// <summary>
    /// open stays true from EnablePanel until the shrink tween completes.
    /// </summary>
    private bool open;
    private bool closing;
    

    private void Awake()
    {
        UpdateUI();
        descriptionPanel.SetActive(false);
        menu.OnMenuScreenChanged += _ => DisablePanel();
    }

    public void ToggleButton(UnityEngine.InputSystem.InputAction.CallbackContext ctx)
    {
        // Only the started phase toggles, so one press does not also toggle on the performed and
        // canceled callbacks.
        if (ctx.started)
        {
            TogglePanel();
        }
    }

    public void TogglePanel()
    {
        if (!open) EnablePanel();
        else DisablePanel();
    }

    private void EnablePanel()
    {
        if (closing)
            return;
        
        open = true;
        
        gameObject.SetActive(true);
        transform.localScale = startScale;
        
        scaleTweenX.Play(transform.LeanScaleX(1, scaleTweenX.time));
        // The Y tween starts tweenDelay after the X tween.
        scaleTweenY.Play(transform.LeanScaleY(1, scaleTweenY.time)).setDelay(tweenDelay);

        // Toggle i starts after modsTweenDelay + i·modsTweenDelayBetween; with the defaults, the
        // third toggle (i=2) starts at 0.7 s.
        for (int i = 0; i < modToggles.Length; i++)
        {
            var toggle = modToggles[i];
            toggle.transform.localScale = Vector3.zero;
            toggle
                .LeanScale(Vector3.one, modsTween.time)
                .setEase(modsTween.type)
                .setDelay(modsTweenDelay + modsTweenDelayBetween * i);
        }
    }

    private void DisablePanel()
    {
        if (closing)
            return;

        // The open tweens are cancelled so they do not compete with the shrink.
        scaleTweenX.Cancel();
        scaleTweenY.Cancel();
        
        closing = true;
        
        scaleDownTween.Play(transform.LeanScale(Vector3.zero, scaleDownTween.time))
            .setOnComplete(() =>
            {
                closing = false;
                open = false;
                gameObject.SetActive(false);
            });
    }
    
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
        float mult = ScoreManager.ScoreMultiplier();
        // For example, a multiplier of 1.2 shows as "Score: 1.20x".
        scoreMultText.text = $"Score: {mult:0.00}x";
    }

    public void ShowDescription(string desc)
    {
        descriptionText.text = desc;
        descriptionPanel.SetActive(true);
    }
}
