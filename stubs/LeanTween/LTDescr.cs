// Stand-in for LeanTween's LTDescr, LeanTweenType and LTSpline: one tween, its settings (fluent set* calls) and its easing.
using System;
using UnityEngine;

public enum LeanTweenType
{
    notUsed, linear, easeOutQuad, easeInQuad, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuart, easeOutQuart, easeInOutQuart,
    easeInQuint, easeOutQuint, easeInOutQuint, easeInSine, easeOutSine, easeInOutSine, easeInExpo, easeOutExpo, easeInOutExpo, easeInCirc, easeOutCirc, easeInOutCirc,
    easeInBounce, easeOutBounce, easeInOutBounce, easeInBack, easeOutBack, easeInOutBack, easeInElastic, easeOutElastic, easeInOutElastic,
    easeSpring, easeShake, punch, once, clamp, pingPong, animationCurve
}

public class LTDescr
{
    internal enum Kind { Value, Value3, ValueColor, Move, MoveX, MoveLocalX, MoveLocalY, CanvasMove, CanvasMoveX, Scale, ScaleX, ScaleY, RotateAroundLocal, AlphaCanvas, Size, MoveSpline }

    internal Kind kind;
    internal GameObject target;
    internal bool hasTarget, removed, fromSet;
    internal Color fromColor, toColor;
    internal Vector3 axis;
    internal Quaternion origRotation;
    internal LTSpline spline;
    Action onComplete, onStart;
    Action<float> onUpdateFloat;
    Action<Vector2> onUpdateVector2;
    Action<Color> onUpdateColor;

    internal int idValue;
    public int uniqueId => idValue;
    public float time, passed, delay, ratioPassed;
    public Vector3 from, to;
    public bool hasInitiliazed, useEstimatedTime, useManualTime;
    public LeanTweenType tweenType = LeanTweenType.linear;
    public Transform trans => target ? target.transform : null;

    public LTDescr setEase(LeanTweenType easeType) { tweenType = easeType == LeanTweenType.notUsed ? LeanTweenType.linear : easeType; return this; }
    public LTDescr setDelay(float delay) { this.delay = delay; return this; }
    public LTDescr setTime(float time) { this.time = time; return this; }
    public LTDescr setFrom(float from) => setFrom(new Vector3(from, 0, 0));
    public LTDescr setFrom(Vector3 from) { this.from = from; fromSet = true; return this; }
    public LTDescr setFrom(Color from) { fromColor = from; this.from = new Vector3(from.a, 0, 0); fromSet = true; return this; }
    public LTDescr setTo(Color to) { toColor = to; this.to = new Vector3(to.a, 0, 0); return this; }
    public LTDescr setOnUpdate(Action<float> onUpdate) { onUpdateFloat = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Vector2> onUpdate) { onUpdateVector2 = onUpdate; return this; }
    public LTDescr setOnUpdate(Action<Color> onUpdate) { onUpdateColor = onUpdate; return this; }
    public LTDescr setOnComplete(Action onComplete) { this.onComplete = onComplete; return this; }
    public LTDescr setOnStart(Action onStart) { this.onStart = onStart; return this; }
    /// <summary>True: the tween runs on unscaled time (the real library names this parameter useUnScaledTime).</summary>
    public LTDescr setIgnoreTimeScale(bool useTimeScale) { useEstimatedTime = useTimeScale; return this; }
    public LTDescr setUseManualTime(bool useManualTime) { this.useManualTime = useManualTime; return this; }

    // ---- running (called by LeanTween's loop) ----

    /// <summary>Advances one frame; true when the tween is over (finished, or its target is gone).</summary>
    internal bool Tick()
    {
        float dt = useManualTime ? LeanTween.dtManual : useEstimatedTime ? Time.unscaledDeltaTime : Time.deltaTime;
        if (delay > 0) { delay -= dt; return false; }
        if (!hasInitiliazed)
        {
            Init();
            if (removed) return false;
        }
        passed = Mathf.Clamp(passed + dt, 0, time);
        ratioPassed = passed / time;
        float eased = Apply();
        CallOnUpdate(eased);
        if (removed || (hasTarget && !target)) return false;
        return passed >= time;
    }

    void Init()
    {
        hasInitiliazed = true;
        if (time <= 0) time = float.Epsilon;
        if (!fromSet) CaptureFrom();
        onStart?.Invoke();
    }

    void CaptureFrom()
    {
        Transform t = trans;
        switch (kind)
        {
            case Kind.Move: from = t.position; break;
            case Kind.MoveX: from.x = t.position.x; break;
            case Kind.MoveLocalX: from.x = t.localPosition.x; break;
            case Kind.MoveLocalY: from.x = t.localPosition.y; break;
            case Kind.CanvasMove: from = Rect.anchoredPosition3D; break;
            case Kind.CanvasMoveX: from.x = Rect.anchoredPosition3D.x; break;
            case Kind.Scale: from = t.localScale; break;
            case Kind.ScaleX: from.x = t.localScale.x; break;
            case Kind.ScaleY: from.x = t.localScale.y; break;
            case Kind.RotateAroundLocal: from.x = 0; origRotation = t.localRotation; break;
            case Kind.AlphaCanvas: from.x = LeanTween.GetCanvasAlpha(target); break;
            case Kind.Size: from = Rect.sizeDelta; break;
            case Kind.MoveSpline: from.x = 0; to.x = 1; break;
        }
    }

    RectTransform Rect => trans as RectTransform;

    /// <summary>Sets the eased value on the target and returns the eased ratio.</summary>
    float Apply()
    {
        float e = Ease(ratioPassed);
        Vector3 v = from + (to - from) * e;
        Transform t = trans;
        switch (kind)
        {
            case Kind.Move: t.position = v; break;
            case Kind.MoveX: { Vector3 p = t.position; p.x = v.x; t.position = p; break; }
            case Kind.MoveLocalX: { Vector3 p = t.localPosition; p.x = v.x; t.localPosition = p; break; }
            case Kind.MoveLocalY: { Vector3 p = t.localPosition; p.y = v.x; t.localPosition = p; break; }
            case Kind.CanvasMove: Rect.anchoredPosition3D = v; break;
            case Kind.CanvasMoveX: { Vector3 p = Rect.anchoredPosition3D; p.x = v.x; Rect.anchoredPosition3D = p; break; }
            case Kind.Scale: t.localScale = v; break;
            case Kind.ScaleX: { Vector3 s = t.localScale; s.x = v.x; t.localScale = s; break; }
            case Kind.ScaleY: { Vector3 s = t.localScale; s.y = v.x; t.localScale = s; break; }
            case Kind.RotateAroundLocal: t.localRotation = origRotation * Quaternion.AngleAxis(v.x, axis); break;
            case Kind.AlphaCanvas: LeanTween.SetCanvasAlpha(target, v.x); break;
            case Kind.Size: Rect.sizeDelta = v; break;
            case Kind.MoveSpline: t.position = spline.point(v.x); break;
        }
        return e;
    }

    Color CurrentColor(float e) => fromColor + (toColor - fromColor) * e;

    void CallOnUpdate(float e)
    {
        bool single = kind == Kind.Value || kind == Kind.MoveX || kind == Kind.MoveLocalX || kind == Kind.MoveLocalY || kind == Kind.CanvasMoveX
            || kind == Kind.ScaleX || kind == Kind.ScaleY || kind == Kind.RotateAroundLocal || kind == Kind.AlphaCanvas;
        Vector3 v = from + (to - from) * e;
        float val = single ? v.x : e;
        onUpdateFloat?.Invoke(val);
        onUpdateVector2?.Invoke(v);
        onUpdateColor?.Invoke(CurrentColor(e));
    }

    internal void CallOnComplete()
    {
        onComplete?.Invoke();
    }

    // ---- easing: the curves that the game and its maps name; any other type runs linearly ----
    float Ease(float t)
    {
        switch (tweenType)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return 1 - (1 - t) * (1 - t);
            case LeanTweenType.easeInQuart: return Pow4(t);
            case LeanTweenType.easeOutQuart: return 1 - Pow4(1 - t);
            case LeanTweenType.easeInOutQuart: return t < 0.5f ? 8 * Pow4(t) : 1 - 8 * Pow4(1 - t);
            case LeanTweenType.easeOutBack:
            {
                const float overshoot = 1.70158f; // goes about 10% past the end before settling
                float u = t - 1;
                return 1 + u * u * ((overshoot + 1) * u + overshoot);
            }
            default: return t;
        }
    }

    static float Pow4(float x) => x * x * x * x;
}

/// <summary>A Catmull-Rom path; the first and last points only shape the ends.</summary>
public class LTSpline
{
    public Vector3[] pts;
    public LTSpline(params Vector3[] pts) => this.pts = pts;

    public Vector3 point(float ratio)
    {
        int sections = pts.Length - 3;
        // With fewer than four points this gives a straight line between the first and last point.
        // The real LTSpline asks for four or more points.
        if (sections < 1) return pts.Length == 0 ? Vector3.zero : Vector3.LerpUnclamped(pts[0], pts[pts.Length - 1], ratio);
        ratio = Mathf.Clamp01(ratio);
        // The ratio is split into equal shares per section, whatever each section's length, so
        // speed varies along the path. By default, LeanTween maps the ratio by distance along the
        // path so that the speed stays constant.
        int cur = Math.Min((int)Math.Floor(ratio * sections), sections - 1);
        float u = ratio * sections - cur;
        Vector3 a = pts[cur], b = pts[cur + 1], c = pts[cur + 2], d = pts[cur + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }
}
