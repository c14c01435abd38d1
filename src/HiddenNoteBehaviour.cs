/*
 * Fades a note's Shapes renderers out by tweening their alpha from 1 to 0. Init must run before
 * FadeOut. Hold bodies wait noteAppearTime before fading, and re-enabling an initialized note
 * restores full alpha.
 */
using Sirenix.Utilities;
using UnityEngine;
using Shapes;

public class HiddenNoteBehaviour : MonoBehaviour
{
    public TimeManager timeManager;
    public LeanTweenType dissapearTweenType;
    public float dissapearTime;

    private ShapeRenderer[] noteShapes;
    private bool hasInit;
    private bool isHoldBody;
    private float appearTime;
    
    public void Init()
    {
        InitShapes();
        isHoldBody = GetComponent<HoldBody>() != null;
        if (isHoldBody)
        {
            appearTime = timeManager.song.difficultySettings.noteAppearTime;
        }
        hasInit = true;
    }

    public void InitShapes()
    {
        noteShapes = GetComponentsInChildren<ShapeRenderer>();
        SetAlpha(1);
    }

    private void OnEnable()
    {
        // Skipped before Init, while noteShapes is not yet cached.
        if (hasInit)
        {
            SetAlpha(1);
        }
    }

    public void FadeOut()
    {
        var tween = LeanTween.value(gameObject, SetAlpha, 1, 0, dissapearTime)
            .setEase(dissapearTweenType);

        if (isHoldBody)
        {
            tween.setDelay(appearTime);
        }
    }

    /// <summary>
    /// Changes only the alpha channel of each cached renderer, keeping its colour.
    /// </summary>
    private void SetAlpha(float a) =>
        noteShapes.ForEach(shape =>
            shape.Color = shape.Color.WithAlpha(a));
}
