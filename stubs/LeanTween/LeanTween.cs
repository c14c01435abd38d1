// Stand-in for LeanTween: a small tween runner on the player loop (EngineLoop.PreUpdate).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public static partial class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;
    static bool hooked;

    /// <summary>The step that tweens set to setUseManualTime(true) advance by each frame (kept until changed, as in LeanTween).</summary>
    public static float dtManual;
    public static AnimationCurve punch = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.112586f, 0.9976035f), new Keyframe(0.3120486f, -0.1720615f),
        new Keyframe(0.4316337f, 0.07030682f), new Keyframe(0.5524869f, -0.03141804f), new Keyframe(0.6549395f, 0.003909959f),
        new Keyframe(0.770987f, -0.009817753f), new Keyframe(0.8838775f, 0.001939224f), new Keyframe(1f, 0f));
    public static AnimationCurve shake = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.25f, 1f), new Keyframe(0.75f, -1f), new Keyframe(1f, 0f));

    public static int tweensRunning => tweens.Count;

    public static void init() => init(400);
    public static void init(int maxSimultaneousTweens)
    {
        if (hooked) return;
        hooked = true;
        EngineLoop.PreUpdate += Update;
    }

    /// <summary>Drops every tween without calling anything (LeanTween.reset).</summary>
    public static void reset()
    {
        foreach (LTDescr d in tweens) d.removed = true;
        tweens.Clear();
    }

    static void Update()
    {
        if (tweens.Count == 0) return;
        foreach (LTDescr d in tweens.ToArray())
        {
            if (d.removed) continue;
            if (d.hasTarget && !d.target) { Remove(d); continue; }
            if (!d.Tick() || d.removed) continue;
            Remove(d);
            if (!d.hasTarget || d.target) d.CallOnComplete();
        }
    }

    static void Remove(LTDescr d) { d.removed = true; tweens.Remove(d); }

    static LTDescr Push(GameObject go, LTDescr.Kind kind, Vector3 to, float time)
    {
        init();
        var d = new LTDescr { kind = kind, target = go, hasTarget = go is object, to = to, time = time, idValue = ++lastId };
        tweens.Add(d);
        return d;
    }

    public static float closestRot(float from, float to)
    {
        float minusWhole = 0 - (360 - to), plusWhole = 360 + to;
        float toDiffAbs = Mathf.Abs(to - from), minusDiff = Mathf.Abs(minusWhole - from), plusDiff = Mathf.Abs(plusWhole - from);
        if (toDiffAbs < minusDiff && toDiffAbs < plusDiff) return to;
        return minusDiff < plusDiff ? minusWhole : plusWhole;
    }

    // ---- values ----
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
        => Push(gameObject, LTDescr.Kind.Value, new Vector3(to, 0, 0), time).setFrom(from);
    public static LTDescr value(float from, float to, float time) => value(null, from, to, time);
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Action<float, object> callOnUpdate, float from, float to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
        => Push(gameObject, LTDescr.Kind.Value3, to, time).setFrom(from);
    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time)
        => Push(gameObject, LTDescr.Kind.Value3, to, time).setFrom(from);
    public static LTDescr value(GameObject gameObject, Action<Vector3> callOnUpdate, Vector3 from, Vector3 to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
        => Push(gameObject, LTDescr.Kind.ValueColor, new Vector3(to.a, 0, 0), time).setFrom(from).setTo(to);
    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    public static LTDescr delayedCall(float delayTime, Action callback) => delayedCall(null, delayTime, callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action callback)
        => Push(gameObject, LTDescr.Kind.Delay, Vector3.zero, delayTime).setOnComplete(callback);
    public static LTDescr delayedCall(GameObject gameObject, float delayTime, Action<object> callback)
        => Push(gameObject, LTDescr.Kind.Delay, Vector3.zero, delayTime).setOnComplete(callback);

    // ---- transforms ----
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Push(gameObject, LTDescr.Kind.Move, to, time);
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMove, to, time);
    public static LTDescr moveX(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time);
    public static LTDescr moveY(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveY, new Vector3(to, 0, 0), time);
    public static LTDescr moveZ(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveZ, new Vector3(to, 0, 0), time);
    public static LTDescr moveX(RectTransform rectTrans, float to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMoveX, new Vector3(to, 0, 0), time);
    public static LTDescr moveY(RectTransform rectTrans, float to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMoveY, new Vector3(to, 0, 0), time);
    public static LTDescr moveZ(RectTransform rectTrans, float to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMoveZ, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocal(GameObject gameObject, Vector3 to, float time) => Push(gameObject, LTDescr.Kind.MoveLocal, to, time);
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocalZ(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveLocalZ, new Vector3(to, 0, 0), time);
    public static LTDescr moveSpline(GameObject gameObject, Vector3[] to, float time)
    {
        LTDescr d = Push(gameObject, LTDescr.Kind.MoveSpline, new Vector3(1, 0, 0), time);
        d.spline = new LTSpline(to);
        return d;
    }
    public static LTDescr scale(GameObject gameObject, Vector3 to, float time) => Push(gameObject, LTDescr.Kind.Scale, to, time);
    public static LTDescr scale(RectTransform rectTrans, Vector3 to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.Scale, to, time);
    public static LTDescr scaleX(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.ScaleX, new Vector3(to, 0, 0), time);
    public static LTDescr scaleY(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.ScaleY, new Vector3(to, 0, 0), time);
    public static LTDescr scaleZ(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.ScaleZ, new Vector3(to, 0, 0), time);
    public static LTDescr rotate(GameObject gameObject, Vector3 to, float time) => Push(gameObject, LTDescr.Kind.Rotate, to, time);
    public static LTDescr rotateZ(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.RotateZ, new Vector3(to, 0, 0), time);
    public static LTDescr rotateAround(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr d = Push(gameObject, LTDescr.Kind.RotateAround, new Vector3(add, 0, 0), time);
        d.axis = axis;
        return d;
    }
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr d = Push(gameObject, LTDescr.Kind.RotateAroundLocal, new Vector3(add, 0, 0), time);
        d.axis = axis;
        return d;
    }
    public static LTDescr size(RectTransform rectTrans, Vector2 to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.Size, to, time);

    // ---- colours ----
    public static LTDescr alpha(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time);
    public static LTDescr alpha(RectTransform rectTrans, float to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.Alpha, new Vector3(to, 0, 0), time);
    public static LTDescr color(GameObject gameObject, Color to, float time) => Push(gameObject, LTDescr.Kind.Color, new Vector3(to.a, 0, 0), time).setTo(to);
    public static LTDescr colorText(RectTransform rectTrans, Color to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.TextColor, new Vector3(to.a, 0, 0), time).setTo(to);

    // ---- control ----
    public static void cancel(int uniqueId) => cancel(uniqueId, false);
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        LTDescr d = descr(uniqueId);
        if (d == null) return;
        Remove(d);
        if (callOnComplete) d.CallOnComplete();
    }
    public static void cancel(GameObject gameObject) => cancel(gameObject, false);
    public static void cancel(GameObject gameObject, bool callOnComplete)
    {
        if (gameObject is null) return;
        foreach (LTDescr d in tweens.Where(t => t.target == (object)gameObject).ToArray())
        {
            Remove(d);
            if (callOnComplete) d.CallOnComplete();
        }
    }
    public static void cancel(GameObject gameObject, int uniqueId, bool callOnComplete = false)
    {
        LTDescr d = descr(uniqueId);
        if (d != null && d.target == (object)gameObject) cancel(uniqueId, callOnComplete);
    }
    public static void cancel(RectTransform rectTransform) => cancel(rectTransform ? rectTransform.gameObject : null);
    public static void cancelAll() => cancelAll(false);
    public static void cancelAll(bool callComplete)
    {
        foreach (LTDescr d in tweens.ToArray())
        {
            Remove(d);
            if (callComplete) d.CallOnComplete();
        }
    }

    public static LTDescr descr(int uniqueId) => tweens.FirstOrDefault(t => t.idValue == uniqueId && !t.removed);
    public static LTDescr description(int uniqueId) => descr(uniqueId);
    public static LTDescr[] descriptions(GameObject gameObject) => tweens.Where(t => t.target == (object)gameObject).ToArray();
    public static bool isTweening(int uniqueId) => descr(uniqueId) != null;
    public static bool isTweening(GameObject gameObject) => gameObject is object && tweens.Any(t => t.target == (object)gameObject);
    public static bool isTweening(RectTransform rectTransform) => rectTransform && isTweening(rectTransform.gameObject);
    public static bool isTweening() => tweens.Count > 0;

    public static void pause(int uniqueId) => descr(uniqueId)?.pause();
    public static void resume(int uniqueId) => descr(uniqueId)?.resume();
    public static void pause(GameObject gameObject) { foreach (LTDescr d in descriptions(gameObject)) d.pause(); }
    public static void resume(GameObject gameObject) { foreach (LTDescr d in descriptions(gameObject)) d.resume(); }
    public static void pauseAll() { foreach (LTDescr d in tweens) d.pause(); }
    public static void resumeAll() { foreach (LTDescr d in tweens) d.resume(); }

    // ---- colour access by reflection (Graphic/TMP/SpriteRenderer `color`, other renderers' `material.color`) and CanvasGroup alpha ----
    internal static List<Component> ColorTargets(GameObject go, bool recursive)
    {
        var found = new List<Component>();
        if (!go) return found;
        IEnumerable<Component> comps = recursive ? go.GetComponentsInChildren<Component>(true) : go.GetComponents<Component>();
        foreach (Component c in comps)
            if (ColorProperty(c.GetType()) != null || MaterialProperty(c.GetType()) != null) found.Add(c);
        return found;
    }
    static PropertyInfo ColorProperty(Type t)
    {
        PropertyInfo p = t.GetProperty("color", BindingFlags.Public | BindingFlags.Instance);
        return p != null && p.PropertyType == typeof(Color) && p.CanWrite ? p : null;
    }
    static PropertyInfo MaterialProperty(Type t)
    {
        PropertyInfo p = t.GetProperty("material", BindingFlags.Public | BindingFlags.Instance);
        return p != null && p.PropertyType == typeof(Material) ? p : null;
    }
    internal static Color GetColor(Component c)
    {
        PropertyInfo p = ColorProperty(c.GetType());
        if (p != null) return (Color)p.GetValue(c);
        var m = (Material)MaterialProperty(c.GetType())?.GetValue(c);
        return m != null ? m.color : Color.white;
    }
    internal static void SetColor(Component c, Color value)
    {
        PropertyInfo p = ColorProperty(c.GetType());
        if (p != null) { p.SetValue(c, value); return; }
        var m = (Material)MaterialProperty(c.GetType())?.GetValue(c);
        if (m != null) m.color = value;
    }
    internal static float GetCanvasAlpha(GameObject go) { CanvasGroup g = go ? go.GetComponent<CanvasGroup>() : null; return g ? g.alpha : 1; }
    internal static void SetCanvasAlpha(GameObject go, float value) { CanvasGroup g = go ? go.GetComponent<CanvasGroup>() : null; if (g) g.alpha = value; }
    internal static LTDescr AlphaCanvas(GameObject go, float to, float time) => Push(go, LTDescr.Kind.AlphaCanvas, new Vector3(to, 0, 0), time);
}
