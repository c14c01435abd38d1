using System;
using UnityEngine;

/// <summary>
/// Tween settings kept on a component or event: Play applies the ease (and the time when
/// autoSetTime is on) to a tween, cancelling the one it played before when autoCancel is on.
/// </summary>
[Serializable]
public class AutoTween
{
    public float time = 0.25f;
    public LeanTweenType type = LeanTweenType.easeOutQuad;
    public bool autoCancel = true;
    public bool autoSetTime;

    [NonSerialized] private LTDescr lastTween;

    public LTDescr Play(LTDescr tween)
    {
        if (autoCancel)
            Cancel();

        tween.setEase(type);
        if (autoSetTime)
            tween.setTime(time);

        lastTween = tween;
        return tween;
    }

    public void Cancel()
    {
        if (lastTween != null && LeanTween.isTweening(lastTween.uniqueId))
            LeanTween.cancel(lastTween.uniqueId);
        lastTween = null;
    }

    public AutoTween Clone()
    {
        AutoTween clone = (AutoTween)MemberwiseClone();
        clone.lastTween = null;
        return clone;
    }
}
