/*
 * Gives callers a non-generic handle on an event editor: Init binds the edited event, Toggle shows
 * or hides it, and ValidateEvent reports whether an event may be kept, passing by default.
 */
using UnityEngine;

public abstract class CustomEventEditorBehaviour : MonoBehaviour
{
    public abstract void Init(CustomSongEvent _target);

    public void Toggle(bool state)
    {
        gameObject.SetActive(state);
    }

    public abstract bool ValidateEvent(CustomSongEvent _target, out string errorMessage);
}

public abstract class CustomEventEditor<T> : CustomEventEditorBehaviour where T : CustomSongEvent
{
    protected T target;

    public override void Init(CustomSongEvent _target)
    {
        // Throws InvalidCastException if the event is not a T.
        target = (T)_target;
    }

    public override bool ValidateEvent(CustomSongEvent _target, out string errorMessage)
    {
        errorMessage = "";
        return true;
    }
}
