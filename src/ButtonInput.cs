/*
 * Both key actions report their started and canceled phases to one handler per side, and Send
 * turns them into disc presses and releases. Only a press raises OnInput. Each phase also reaches
 * that side's note clicker.
 */
using System;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityTemplateProjects;

/// <summary>
/// Routes the left and right key actions to their disc and note clicker. OnInput tells which side
/// was pressed (true for the right disc).
/// </summary>
public class ButtonInput : MonoBehaviour
{
    [SerializeField] private InputActionReference leftAction;
    [SerializeField] private InputActionReference rightAction;
    [SerializeField] private DiscController leftDisc;
    [SerializeField] private DiscController rightDisc;
    [SerializeField] private NoteClicker leftClicker;
    [SerializeField] private NoteClicker rightClicker;

    public event Action<bool> OnInput;

    private void OnEnable()
    {
        // Subscribing to canceled as well as started is what lets a release reach EndInput;
        // without it a disc would stay held.
        leftAction.action.started += Left;
        leftAction.action.canceled += Left;
        rightAction.action.started += Right;
        rightAction.action.canceled += Right;
        leftAction.action.Enable();
        rightAction.action.Enable();
    }

    private void OnDisable()
    {
        // The same handlers are removed so that a later OnEnable does not subscribe them a second
        // time.
        leftAction.action.started -= Left;
        leftAction.action.canceled -= Left;
        rightAction.action.started -= Right;
        rightAction.action.canceled -= Right;
    }

    /// <summary>
    /// Only started and canceled are subscribed, so exactly one of the two flags is true on each
    /// call.
    /// </summary>
    private void Left(InputAction.CallbackContext context) => Send(false, context.started, context.canceled);

    private void Right(InputAction.CallbackContext context) => Send(true, context.started, context.canceled);

    private void Send(bool right, bool started, bool canceled)
    {
        DiscController disc = right ? rightDisc : leftDisc;
        if (started)
        {
            // The disc takes the press before OnInput fires, so listeners already see that disc in
            // input.
            disc.StartInput();
            OnInput?.Invoke(right);
        }
        else if (canceled)
        {
            // A release only ends disc input and raises no OnInput.
            disc.EndInput();
        }

        (right ? rightClicker : leftClicker).OnInput(started, canceled);
    }
}
