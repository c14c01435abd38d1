/*
 * Handles the escape action: each press closes every listed canvas that is active and invokes the
 * fallback event only when none was open.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;

public class EscFunctions : MonoBehaviour
{
    [SerializeField] private GameObject[] opennableCanvases;

    [SerializeField] private UnityEvent eventWithNoSettingsOpen;

    public void Esc(InputAction.CallbackContext ctx)
    {
        if (!ctx.started)
        {
            return;
        }

        bool atLeastOneOpen = false;

        // The loop keeps going after the first close, so one press closes all open canvases.
        foreach (var go in opennableCanvases)
        {
            if (CloseIfOpen(go) && !atLeastOneOpen)
            {
                atLeastOneOpen = true;
            }
        }

        if (atLeastOneOpen)
        {
            return;
        }

        eventWithNoSettingsOpen?.Invoke();
    }

    private static bool CloseIfOpen(GameObject go)
    {
        // activeSelf checks only this object's own flag, not its parents'.
        if (go.activeSelf)
        {
            go.SetActive(false);
            return true;
        }
        return false;
    }
}
