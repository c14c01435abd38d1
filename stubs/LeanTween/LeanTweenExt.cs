// Stand-in for LeanTween's LeanTweenExt: the extension methods on GameObject/Transform/RectTransform/CanvasGroup.
using System;
using UnityEngine;

public static class LeanTweenExt
{
    public static LTDescr LeanAlpha(this CanvasGroup canvas, float to, float time) => LeanTween.alphaCanvas(canvas, to, time);
    public static LTDescr LeanMove(this Transform transform, Vector3 to, float time) => LeanTween.move(transform.gameObject, to, time);
    public static LTDescr LeanMove(this RectTransform rectTransform, Vector3 to, float time) => LeanTween.move(rectTransform, to, time);
    public static LTDescr LeanMoveX(this Transform transform, float to, float time) => LeanTween.moveX(transform.gameObject, to, time);
    public static LTDescr LeanMoveX(this RectTransform rectTransform, float to, float time) => LeanTween.moveX(rectTransform, to, time);
    public static LTDescr LeanMoveLocalX(this Transform transform, float to, float time) => LeanTween.moveLocalX(transform.gameObject, to, time);
    public static LTDescr LeanMoveLocalY(this Transform transform, float to, float time) => LeanTween.moveLocalY(transform.gameObject, to, time);
    public static LTDescr LeanMoveSpline(this Transform transform, Vector3[] to, float time) => LeanTween.moveSpline(transform.gameObject, to, time);
    public static LTDescr LeanScale(this Transform transform, Vector3 to, float time) => LeanTween.scale(transform.gameObject, to, time);
    public static LTDescr LeanScale(this RectTransform rectTransform, Vector3 to, float time) => LeanTween.scale(rectTransform, to, time);
    public static LTDescr LeanScaleX(this Transform transform, float to, float time) => LeanTween.scaleX(transform.gameObject, to, time);
    public static LTDescr LeanScaleY(this Transform transform, float to, float time) => LeanTween.scaleY(transform.gameObject, to, time);
    public static LTDescr LeanRotateAroundLocal(this Transform transform, Vector3 axis, float add, float time) => LeanTween.rotateAroundLocal(transform.gameObject, axis, add, time);
    public static LTDescr LeanSize(this RectTransform rectTransform, Vector2 to, float time) => LeanTween.size(rectTransform, to, time);
    public static void LeanSetPosY(this Transform transform, float val) { Vector3 p = transform.position; p.y = val; transform.position = p; }
    public static void LeanSetLocalPosX(this Transform transform, float val) { Vector3 p = transform.localPosition; p.x = val; transform.localPosition = p; }
    public static void LeanSetLocalPosY(this Transform transform, float val) { Vector3 p = transform.localPosition; p.y = val; transform.localPosition = p; }
}

public static partial class LeanTween
{
    public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time) => AlphaCanvas(canvasGroup.gameObject, to, time);
}
