// Stand-in for the Input System's PlayerInput: enables its actions while enabled and calls the handlers bound to each action's callbacks.
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.InputSystem
{
    public class PlayerInput : MonoBehaviour
    {
        readonly List<(string action, UnityAction<InputAction.CallbackContext> handler)> bound = new List<(string, UnityAction<InputAction.CallbackContext>)>();
        InputActionAsset asset;
        bool hooked;

        public InputActionAsset actions
        {
            get => asset;
            set
            {
                if (isActiveAndEnabled) OnDisable();
                asset = value;
                if (isActiveAndEnabled) OnEnable();
            }
        }

        /// <summary>Host: calls the handler for every callback of the named action, as the scene's action events do.</summary>
        public void Bind(string actionName, UnityAction<InputAction.CallbackContext> handler) => bound.Add((actionName, handler));

        void OnEnable()
        {
            if (asset == null || hooked) return;
            hooked = true;
            foreach (InputActionMap map in asset.actionMaps) map.actionTriggered += Dispatch;
            asset.Enable();
        }

        void OnDisable()
        {
            if (asset == null || !hooked) return;
            hooked = false;
            asset.Disable();
            foreach (InputActionMap map in asset.actionMaps) map.actionTriggered -= Dispatch;
        }

        void Dispatch(InputAction.CallbackContext ctx)
        {
            foreach (var (action, handler) in bound.ToArray())
                if (string.Equals(action, ctx.action.name, System.StringComparison.OrdinalIgnoreCase)) handler(ctx);
        }
    }
}
