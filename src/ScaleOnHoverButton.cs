/*
 * Scales its object up on pointer enter and back to its initial scale on pointer exit with
 * LeanTween. On click it cancels the hover tween and plays a ScaleTween. Hover tweens are skipped
 * while the click tween is scaling.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class ScaleOnHoverButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, IPointerClickHandler
{
    [SerializeField] float hoverScale = 1.25f;

    [Space, SerializeField] private ScaleTween clickScaleTween;
    [SerializeField] float scaleTime;
    [SerializeField] private LeanTweenType scaleUpType;
    [SerializeField] private LeanTweenType scaleDownType;

    /// <summary>
    /// Id of the current hover tween, so the next pointer event can cancel it.
    /// </summary>
    int tweenId;
    
    private Vector3 startScale;

    private void Awake()
    {
        startScale = transform.localScale;
        // Passes the original scale to the click tween so that it uses the same base as the hover
        // tweens.
        clickScaleTween.startScale = startScale;
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        // The previous hover tween is cancelled even when the click tween is running and no new
        // hover tween starts.
        LeanTween.cancel(tweenId);
        if (clickScaleTween.scaling)
            return;
        tweenId = transform.LeanScale(startScale * hoverScale, scaleTime).setEase(scaleUpType).uniqueId;
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        LeanTween.cancel(tweenId);
        if (clickScaleTween.scaling)
            return;
        tweenId = transform.LeanScale(startScale, scaleTime).setEase(scaleDownType).uniqueId;
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // The hover tween is cancelled so it cannot fight the click scaling.
        LeanTween.cancel(tweenId);
        clickScaleTween.Scale(0f);
    }
}
