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
    public float time, passed, delay, ratioPassed, overshoot = 1, period = 0.3f;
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

    // ---- easing (Robert Penner's equations, on the ratio 0..1) ----
    float Ease(float t)
    {
        switch (tweenType)
        {
            case LeanTweenType.easeInQuad: return t * t;
            case LeanTweenType.easeOutQuad: return -t * (t - 2);
            case LeanTweenType.easeInOutQuad: return t < 0.5f ? 2 * t * t : -1 + (4 - 2 * t) * t;
            case LeanTweenType.easeInCubic: return t * t * t;
            case LeanTweenType.easeOutCubic: { float u = t - 1; return u * u * u + 1; }
            case LeanTweenType.easeInOutCubic: return t < 0.5f ? 4 * t * t * t : 1 + 4 * Cube(t - 1);
            case LeanTweenType.easeInQuart: return t * t * t * t;
            case LeanTweenType.easeOutQuart: { float u = t - 1; return 1 - u * u * u * u; }
            case LeanTweenType.easeInOutQuart: { if (t < 0.5f) return 8 * t * t * t * t; float u = t - 1; return 1 - 8 * u * u * u * u; }
            case LeanTweenType.easeInQuint: return t * t * t * t * t;
            case LeanTweenType.easeOutQuint: { float u = t - 1; return u * u * u * u * u + 1; }
            case LeanTweenType.easeInOutQuint: { if (t < 0.5f) return 16 * t * t * t * t * t; float u = t - 1; return 1 + 16 * u * u * u * u * u; }
            case LeanTweenType.easeInSine: return 1 - Mathf.Cos(t * Mathf.PI / 2);
            case LeanTweenType.easeOutSine: return Mathf.Sin(t * Mathf.PI / 2);
            case LeanTweenType.easeInOutSine: return -0.5f * (Mathf.Cos(Mathf.PI * t) - 1);
            case LeanTweenType.easeInExpo: return t <= 0 ? 0 : Mathf.Pow(2, 10 * (t - 1));
            case LeanTweenType.easeOutExpo: return t >= 1 ? 1 : 1 - Mathf.Pow(2, -10 * t);
            case LeanTweenType.easeInOutExpo:
                if (t <= 0) return 0;
                if (t >= 1) return 1;
                return t < 0.5f ? 0.5f * Mathf.Pow(2, 20 * t - 10) : 1 - 0.5f * Mathf.Pow(2, -20 * t + 10);
            case LeanTweenType.easeInCirc: return 1 - Mathf.Sqrt(Math.Max(0, 1 - t * t));
            case LeanTweenType.easeOutCirc: { float u = t - 1; return Mathf.Sqrt(Math.Max(0, 1 - u * u)); }
            case LeanTweenType.easeInOutCirc:
                return t < 0.5f ? 0.5f * (1 - Mathf.Sqrt(Math.Max(0, 1 - 4 * t * t))) : 0.5f * (Mathf.Sqrt(Math.Max(0, 1 - Sq(2 * t - 2))) + 1);
            case LeanTweenType.easeInBounce: return 1 - Bounce(1 - t);
            case LeanTweenType.easeOutBounce: return Bounce(t);
            case LeanTweenType.easeInOutBounce: return t < 0.5f ? 0.5f * (1 - Bounce(1 - 2 * t)) : 0.5f * Bounce(2 * t - 1) + 0.5f;
            case LeanTweenType.easeInBack: { float s = 1.70158f * overshoot; return t * t * ((s + 1) * t - s); }
            case LeanTweenType.easeOutBack: { float s = 1.70158f * overshoot, u = t - 1; return u * u * ((s + 1) * u + s) + 1; }
            case LeanTweenType.easeInOutBack:
            {
                float s = 1.70158f * overshoot * 1.525f;
                if (t < 0.5f) { float u = 2 * t; return 0.5f * u * u * ((s + 1) * u - s); }
                float w = 2 * t - 2; return 0.5f * (w * w * ((s + 1) * w + s) + 2);
            }
            case LeanTweenType.easeInElastic:
                if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                return -Mathf.Pow(2, 10 * (t - 1)) * Mathf.Sin((t - 1 - period / 4) * (2 * Mathf.PI) / period) * overshoot;
            case LeanTweenType.easeOutElastic:
                if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                return Mathf.Pow(2, -10 * t) * Mathf.Sin((t - period / 4) * (2 * Mathf.PI) / period) * overshoot + 1;
            case LeanTweenType.easeInOutElastic:
            {
                if (t <= 0 || t >= 1) return t <= 0 ? 0 : 1;
                float p = period * 1.5f, u = 2 * t - 1;
                if (u < 0) return -0.5f * Mathf.Pow(2, 10 * u) * Mathf.Sin((u - p / 4) * (2 * Mathf.PI) / p) * overshoot;
                return Mathf.Pow(2, -10 * u) * Mathf.Sin((u - p / 4) * (2 * Mathf.PI) / p) * 0.5f * overshoot + 1;
            }
            case LeanTweenType.easeSpring:
            {
                float u = Mathf.Clamp01(t);
                return (Mathf.Sin(u * Mathf.PI * (0.2f + 2.5f * u * u * u)) * Mathf.Pow(1 - u, 2.2f) + u) * (1 + 1.2f * (1 - u));
            }
            default: return t;
        }
    }

    static float Sq(float x) => x * x;
    static float Cube(float x) => x * x * x;
    static float Bounce(float t)
    {
        if (t < 1 / 2.75f) return 7.5625f * t * t;
        if (t < 2 / 2.75f) { t -= 1.5f / 2.75f; return 7.5625f * t * t + 0.75f; }
        if (t < 2.5f / 2.75f) { t -= 2.25f / 2.75f; return 7.5625f * t * t + 0.9375f; }
        t -= 2.625f / 2.75f; return 7.5625f * t * t + 0.984375f;
    }
}

/// <summary>A Catmull-Rom path; the first and last points only shape the ends.</summary>
public class LTSpline
{
    public Vector3[] pts;
    public LTSpline(params Vector3[] pts) => this.pts = pts;

    public Vector3 point(float ratio)
    {
        int sections = pts.Length - 3;
        if (sections < 1) return pts.Length == 0 ? Vector3.zero : Vector3.LerpUnclamped(pts[0], pts[pts.Length - 1], ratio);
        ratio = Mathf.Clamp01(ratio);
        int cur = Math.Min((int)Math.Floor(ratio * sections), sections - 1);
        float u = ratio * sections - cur;
        Vector3 a = pts[cur], b = pts[cur + 1], c = pts[cur + 2], d = pts[cur + 3];
        return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
    }
}
