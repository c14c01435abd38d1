// Stand-in for LeanTween's LeanTweenExt: the extension methods on GameObject/Transform/RectTransform/CanvasGroup.
using System;
using UnityEngine;

public static class LeanTweenExt
{
    public static LTDescr LeanAlpha(this GameObject gameObject, float to, float time) => LeanTween.alpha(gameObject, to, time);
    public static LTDescr LeanAlpha(this RectTransform rectTransform, float to, float time) => LeanTween.alpha(rectTransform, to, time);
    public static LTDescr LeanAlpha(this CanvasGroup canvas, float to, float time) => LeanTween.alphaCanvas(canvas, to, time);
    public static void LeanCancel(this GameObject gameObject) => LeanTween.cancel(gameObject);
    public static void LeanCancel(this GameObject gameObject, int uniqueId, bool callOnComplete = false) => LeanTween.cancel(gameObject, uniqueId, callOnComplete);
    public static void LeanCancel(this Transform transform) => LeanTween.cancel(transform.gameObject);
    public static LTDescr LeanDelayedCall(this GameObject gameObject, float delayTime, Action callback) => LeanTween.delayedCall(gameObject, delayTime, callback);
    public static LTDescr LeanValue(this GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time) => LeanTween.value(gameObject, callOnUpdate, from, to, time);

    public static LTDescr LeanMove(this GameObject gameObject, Vector3 to, float time) => LeanTween.move(gameObject, to, time);
    public static LTDescr LeanMove(this Transform transform, Vector3 to, float time) => LeanTween.move(transform.gameObject, to, time);
    public static LTDescr LeanMove(this RectTransform rectTransform, Vector3 to, float time) => LeanTween.move(rectTransform, to, time);
    public static LTDescr LeanMoveX(this GameObject gameObject, float to, float time) => LeanTween.moveX(gameObject, to, time);
    public static LTDescr LeanMoveX(this Transform transform, float to, float time) => LeanTween.moveX(transform.gameObject, to, time);
    public static LTDescr LeanMoveX(this RectTransform rectTransform, float to, float time) => LeanTween.moveX(rectTransform, to, time);
    public static LTDescr LeanMoveY(this Transform transform, float to, float time) => LeanTween.moveY(transform.gameObject, to, time);
    public static LTDescr LeanMoveY(this RectTransform rectTransform, float to, float time) => LeanTween.moveY(rectTransform, to, time);
    public static LTDescr LeanMoveLocal(this Transform transform, Vector3 to, float time) => LeanTween.moveLocal(transform.gameObject, to, time);
    public static LTDescr LeanMoveLocalX(this Transform transform, float to, float time) => LeanTween.moveLocalX(transform.gameObject, to, time);
    public static LTDescr LeanMoveLocalY(this Transform transform, float to, float time) => LeanTween.moveLocalY(transform.gameObject, to, time);
    public static LTDescr LeanMoveSpline(this Transform transform, Vector3[] to, float time) => LeanTween.moveSpline(transform.gameObject, to, time);
    public static LTDescr LeanMoveSpline(this GameObject gameObject, Vector3[] to, float time) => LeanTween.moveSpline(gameObject, to, time);

    public static LTDescr LeanScale(this GameObject gameObject, Vector3 to, float time) => LeanTween.scale(gameObject, to, time);
    public static LTDescr LeanScale(this Transform transform, Vector3 to, float time) => LeanTween.scale(transform.gameObject, to, time);
    public static LTDescr LeanScale(this RectTransform rectTransform, Vector3 to, float time) => LeanTween.scale(rectTransform, to, time);
    public static LTDescr LeanScaleX(this Transform transform, float to, float time) => LeanTween.scaleX(transform.gameObject, to, time);
    public static LTDescr LeanScaleY(this Transform transform, float to, float time) => LeanTween.scaleY(transform.gameObject, to, time);
    public static LTDescr LeanScaleZ(this Transform transform, float to, float time) => LeanTween.scaleZ(transform.gameObject, to, time);
    public static LTDescr LeanRotateZ(this Transform transform, float to, float time) => LeanTween.rotateZ(transform.gameObject, to, time);
    public static LTDescr LeanRotateAround(this Transform transform, Vector3 axis, float add, float time) => LeanTween.rotateAround(transform.gameObject, axis, add, time);
    public static LTDescr LeanRotateAroundLocal(this Transform transform, Vector3 axis, float add, float time) => LeanTween.rotateAroundLocal(transform.gameObject, axis, add, time);
    public static LTDescr LeanSize(this RectTransform rectTransform, Vector2 to, float time) => LeanTween.size(rectTransform, to, time);

    public static void LeanSetPosX(this Transform transform, float val) { Vector3 p = transform.position; p.x = val; transform.position = p; }
    public static void LeanSetPosY(this Transform transform, float val) { Vector3 p = transform.position; p.y = val; transform.position = p; }
    public static void LeanSetPosZ(this Transform transform, float val) { Vector3 p = transform.position; p.z = val; transform.position = p; }
    public static void LeanSetLocalPosX(this Transform transform, float val) { Vector3 p = transform.localPosition; p.x = val; transform.localPosition = p; }
    public static void LeanSetLocalPosY(this Transform transform, float val) { Vector3 p = transform.localPosition; p.y = val; transform.localPosition = p; }
    public static void LeanSetLocalPosZ(this Transform transform, float val) { Vector3 p = transform.localPosition; p.z = val; transform.localPosition = p; }
}

public static partial class LeanTween
{
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) => AlphaCanvas(canvasGroup.gameObject, to, time);
}
