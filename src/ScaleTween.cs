/*
 * Every Scale overload ends in Play, which cancels the previous tween by its id, can snap the
 * scale to zero first, and then tweens to startScale. The scaling flag stays true until that
 * tween's completion runs. Awake copies the authored scale into startScale, so any value set there
 * beforehand is replaced.
 */
using System;
using UnityEngine;

/// <summary>
/// Scales its object from zero (or its current scale) to startScale with LeanTween.
/// </summary>
public class ScaleTween : MonoBehaviour
{
    public bool scaleOnEnable;
    public Vector3 startScale = Vector3.one;
    [SerializeField] private float time = 0.25f;
    [SerializeField] private float delay;
    [SerializeField] private LeanTweenType ease = LeanTweenType.easeOutBack;

    public bool scaling { get; private set; }

    private int tweenId = -1;

    private void Awake()
    {
        startScale = transform.localScale;
    }

    private void OnEnable()
    {
        if (scaleOnEnable)
            Scale();
    }

    public void Scale() => Scale(true);

    /// <summary>
    /// This overload always uses the set time and no completion callback, and fromZero defaults to
    /// true.
    /// </summary>
    public void Scale(float delay, bool fromZero = true) => Play(fromZero, delay, null, time);

    /// <summary>Scales to startScale; useDelay waits the set delay, scaleTime overrides the time.</summary>
    public void Scale(bool fromZero, bool useDelay = false, Action onComplete = null, float? scaleTime = null)
        => Play(fromZero, useDelay ? delay : 0, onComplete, scaleTime ?? time);

    private void Play(bool fromZero, float wait, Action onComplete, float duration)
    {
        // Cancelling the last tween first keeps two scale tweens from running on the object at
        // once.
        LeanTween.cancel(tweenId);
        if (fromZero)
            transform.localScale = Vector3.zero;

        scaling = true;
        tweenId = transform.LeanScale(startScale, duration)
            .setEase(ease)
            .setDelay(wait)
            .setOnComplete(() =>
            {
                scaling = false;
                onComplete?.Invoke();
            }).uniqueId;
    }
}
