/*
 * Serializable data for one background color change: target color, timings and a one-shot flag.
 */
using System;
using UnityEngine;

[Serializable]
public struct BackgroundColorChange
{
    public Color color;
    public bool oneShot;
    public float holdDuration;
    public float transitionTime;
    public float transitionBackTime;
}
