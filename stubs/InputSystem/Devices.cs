// Stand-in for the Input System's mouse (Mouse.current: its position and left button), whose state the host sets.
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public class Mouse
    {
        public Vector2Control position { get; } = new Vector2Control();
        public ButtonControl leftButton { get; } = new ButtonControl();
        public static Mouse current { get; } = new Mouse();

        /// <summary>Moves the pointer (the host moves it with this).</summary>
        public void WarpCursorPosition(Vector2 position) => this.position.value = position;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class ButtonControl
    {
        public bool isPressed { get; set; }
    }

    public class Vector2Control
    {
        internal Vector2 value;
        public Vector2 ReadValue() => value;
    }
}
