// Stand-in for LeanTween: a small tween runner on the player loop (EngineLoop.PreUpdate).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static partial class LeanTween
{
    static readonly List<LTDescr> tweens = new List<LTDescr>();
    static int lastId;
    static bool hooked;

    /// <summary>The step that tweens set to setUseManualTime(true) advance by each frame (kept until changed, as in LeanTween).</summary>
    public static float dtManual;
    public static void init() => init(400);
    /// <summary>
    /// The count is ignored and the list has no cap, whereas LeanTween sizes a fixed pool by it and
    /// turns away new tweens once that pool is full.
    /// </summary>
    public static void init(int maxSimultaneousTweens)
    {
        if (hooked) return;
        hooked = true;
        // No GameObject is created here, unlike LeanTween's init, which makes a hidden one
        // carrying a LeanTween component and advances tweens from that component's Update.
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

    // ---- values ----
    public static LTDescr value(GameObject gameObject, float from, float to, float time)
        => Push(gameObject, LTDescr.Kind.Value, new Vector3(to, 0, 0), time).setFrom(from);
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Vector2 from, Vector2 to, float time)
        => Push(gameObject, LTDescr.Kind.Value3, to, time).setFrom(from);
    public static LTDescr value(GameObject gameObject, Action<Vector2> callOnUpdate, Vector2 from, Vector2 to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    public static LTDescr value(GameObject gameObject, Color from, Color to, float time)
        => Push(gameObject, LTDescr.Kind.ValueColor, new Vector3(to.a, 0, 0), time).setFrom(from).setTo(to);
    public static LTDescr value(GameObject gameObject, Action<Color> callOnUpdate, Color from, Color to, float time)
        => value(gameObject, from, to, time).setOnUpdate(callOnUpdate);

    // ---- transforms ----
    public static LTDescr move(GameObject gameObject, Vector3 to, float time) => Push(gameObject, LTDescr.Kind.Move, to, time);
    public static LTDescr move(RectTransform rectTrans, Vector3 to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMove, to, time);
    public static LTDescr moveX(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveX, new Vector3(to, 0, 0), time);
    public static LTDescr moveX(RectTransform rectTrans, float to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.CanvasMoveX, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocalX(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveLocalX, new Vector3(to, 0, 0), time);
    public static LTDescr moveLocalY(GameObject gameObject, float to, float time) => Push(gameObject, LTDescr.Kind.MoveLocalY, new Vector3(to, 0, 0), time);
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
    public static LTDescr rotateAroundLocal(GameObject gameObject, Vector3 axis, float add, float time)
    {
        LTDescr d = Push(gameObject, LTDescr.Kind.RotateAroundLocal, new Vector3(add, 0, 0), time);
        d.axis = axis;
        return d;
    }
    public static LTDescr size(RectTransform rectTrans, Vector2 to, float time) => Push(rectTrans.gameObject, LTDescr.Kind.Size, to, time);

    // ---- control ----
    public static void cancel(int uniqueId) => cancel(uniqueId, false);
    public static void cancel(int uniqueId, bool callOnComplete)
    {
        LTDescr d = descr(uniqueId);
        if (d == null) return;
        Remove(d);
        if (callOnComplete) d.CallOnComplete();
    }

    public static LTDescr descr(int uniqueId) => tweens.FirstOrDefault(t => t.idValue == uniqueId && !t.removed);
    public static bool isTweening(int uniqueId) => descr(uniqueId) != null;

    // ---- CanvasGroup alpha ----
    internal static float GetCanvasAlpha(GameObject go) { CanvasGroup g = go ? go.GetComponent<CanvasGroup>() : null; return g ? g.alpha : 1; }
    internal static void SetCanvasAlpha(GameObject go, float value) { CanvasGroup g = go ? go.GetComponent<CanvasGroup>() : null; if (g) g.alpha = value; }
    internal static LTDescr AlphaCanvas(GameObject go, float to, float time) => Push(go, LTDescr.Kind.AlphaCanvas, new Vector3(to, 0, 0), time);
}
