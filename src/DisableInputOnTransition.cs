/*
 * Turns off the PlayerInput component when TransitionManager reports that a scene change has
 * started.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class DisableInputOnTransition : MonoBehaviour
{
    [SerializeField] private PlayerInput input;
    
    /// <summary>
    /// The handler is only subscribed while the component is enabled, and OnDisable removes it
    /// again.
    /// </summary>
    private void OnEnable()
    {
        TransitionManager.OnSceneChangeStarted += DisableInput;
    }

    private void OnDisable()
    {
        TransitionManager.OnSceneChangeStarted -= DisableInput;
    }

    private void DisableInput()
    {
        input.enabled = false;
    }
}
