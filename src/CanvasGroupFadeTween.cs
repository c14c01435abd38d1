using UnityEngine;

/// <summary>
/// Fades its CanvasGroup in when enabled, and out with FadeOut.
/// </summary>
[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupFadeTween : MonoBehaviour
{
    [SerializeField] private float time = 0.3f;
    [SerializeField] private float delay;
    [SerializeField] private LeanTweenType ease = LeanTweenType.easeOutQuad;

    private CanvasGroup group;
    private int tweenId = -1;

    public float Time => time + delay;

    private void Awake()
    {
        group = GetComponent<CanvasGroup>();
    }

    private void OnEnable()
    {
        Fade(1, time, delay);
    }

    /// <summary>Fades to transparent over fadeTime (the set time when 0) after a delay.</summary>
    public void FadeOut(float fadeTime, float fadeDelay)
    {
        Fade(0, fadeTime > 0 ? fadeTime : time, fadeDelay);
    }

    private void Fade(float to, float duration, float wait)
    {
        LeanTween.cancel(tweenId);
        if (duration <= 0 && wait <= 0)
        {
            group.alpha = to;
            return;
        }
        tweenId = LeanTween.alphaCanvas(group, to, duration).setDelay(wait).setEase(ease).uniqueId;
    }
}
