using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.InputSystem.EnhancedTouch;
using UnityTemplateProjects;
using Touch = UnityEngine.InputSystem.EnhancedTouch.Touch;

/// <summary>
/// Routes touches to the discs: a finger down right of screenDivider (0..1 of the screen width)
/// presses the right disc, left of it the left disc, and lifting that finger releases it.
/// OnInput tells which side was pressed (true for the right disc).
/// </summary>
public class TouchInput : MonoBehaviour
{
    public float screenDivider = 0.5f;

    [SerializeField] private DiscController leftDisc;
    [SerializeField] private DiscController rightDisc;
    [SerializeField] private NoteClicker leftClicker;
    [SerializeField] private NoteClicker rightClicker;

    public event Action<bool> OnInput;

    private readonly Dictionary<int, bool> fingerSides = new Dictionary<int, bool>();

    private void OnEnable()
    {
        EnhancedTouchSupport.Enable();
        Touch.onFingerDown += FingerDown;
        Touch.onFingerUp += FingerUp;
    }

    private void OnDisable()
    {
        Touch.onFingerDown -= FingerDown;
        Touch.onFingerUp -= FingerUp;
        fingerSides.Clear();
    }

    private void FingerDown(Finger finger)
    {
        bool right = finger.screenPosition.x >= screenDivider * Screen.width;
        fingerSides[finger.index] = right;
        (right ? rightDisc : leftDisc).StartInput();
        (right ? rightClicker : leftClicker).OnInput(true, false);
        OnInput?.Invoke(right);
    }

    private void FingerUp(Finger finger)
    {
        if (!fingerSides.TryGetValue(finger.index, out bool right))
            return;

        fingerSides.Remove(finger.index);
        (right ? rightDisc : leftDisc).EndInput();
        (right ? rightClicker : leftClicker).OnInput(false, true);
    }
}
