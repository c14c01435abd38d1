/*
 * Shows the title canvas when this component is enabled. On disable it fades the canvas's
 * CanvasGroupFadeTween children out and deactivates the canvas after the longest fade time, unless
 * the component has been re-enabled by then.
 */
using UnityEngine;
using System.Linq;
using Sirenix.OdinInspector;
using Sirenix.Utilities;

public class MenuTitleCanvasToggler : MonoBehaviour
{
    [SerializeField] private GameObject titleCanvas;

    private CanvasGroupFadeTween[] fadeTweens;
    private float maxTime;

    private void Awake()
    {
        fadeTweens = titleCanvas.GetComponentsInChildren<CanvasGroupFadeTween>(includeInactive: true);
        // The wait before hiding must cover the slowest fade.
        maxTime = fadeTweens.Max(tween => tween.Time);
    }

    private void OnEnable()
    {
        titleCanvas.SetActive(true);
    }

    private void OnDisable()
    {
        // Nothing is scheduled while the application is quitting.
        if (QuitUtils.isQuitting)
            return;
        
        // Unscaled wait. The isActiveAndEnabled check keeps the canvas visible if the component
        // was enabled again during the fade.
        WaitUtils.Wait(maxTime, false, () =>
        {
            if (!isActiveAndEnabled)
                titleCanvas.SetActive(false);
        });
        
        fadeTweens.ForEach(tween =>
        {
            tween.FadeOut(0, 0);
        });
    }
}
