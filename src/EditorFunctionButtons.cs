/*
 * Tracks whether Ctrl, Shift and Alt are held, in static flags that other code can read. The flags
 * are set from input action callbacks, where any phase except canceled counts as pressed. They are
 * cleared on enable and whenever the application's focus or pause state changes, so a key released
 * while unfocused is not left reading as held.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class EditorFunctionButtons : MonoBehaviour
{
    public static bool CtrlPressed;
    public static bool ShiftPressed;
    public static bool AltPressed;

    void OnEnable()
    {
        Reset();
    }

    void Reset()
    {
        CtrlPressed = false;
        ShiftPressed = false;
        AltPressed = false;
    }

    public void Ctrl(InputAction.CallbackContext ctx)
    {
        CtrlPressed = !ctx.canceled;
    }
    
    public void Shift(InputAction.CallbackContext ctx)
    {
        ShiftPressed = !ctx.canceled;
    }
    
    public void Alt(InputAction.CallbackContext ctx)
    {
        AltPressed = !ctx.canceled;
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        Reset();
    }

    void OnApplicationPause(bool pauseStatus)
    {
        Reset();
    }
}
