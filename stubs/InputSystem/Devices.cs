// Stand-in for the Input System's devices and controls (Mouse.current, Keyboard.current, ButtonControl, Vector2Control), whose state the host sets.
using System;
using System.Collections.Generic;
using UnityEngine.InputSystem.Controls;

namespace UnityEngine.InputSystem
{
    public abstract class InputControl
    {
        public string name { get; internal set; } = "";
        public string displayName => InputControlPath.ToDisplayName(name);
        public InputDevice device { get; internal set; }
        public string path => device == null || device == this ? "/" + name : device.path + "/" + name;
        public abstract object ReadValueAsObject();
        public override string ToString() => path;
    }

    public abstract class InputControl<TValue> : InputControl where TValue : struct
    {
        TValue value;
        public TValue ReadValue() => value;
        public TValue ReadDefaultValue() => default;
        public override object ReadValueAsObject() => value;

        /// <summary>Host: sets the control's state.</summary>
        public virtual void Set(TValue newValue) => value = newValue;
    }

    public abstract class InputDevice : InputControl
    {
        static int nextId = 1;
        public int deviceId { get; } = nextId++;
        public bool added => true;
        public bool enabled => true;
        public override object ReadValueAsObject() => null;

        internal T Control<T>(string controlName) where T : InputControl, new() => new T { name = controlName, device = this };
    }

    public class Pointer : InputDevice
    {
        public Vector2Control position { get; }
        public Vector2Control delta { get; }
        public ButtonControl press { get; }
        public static Pointer current => Mouse.current;

        public Pointer()
        {
            position = Control<Vector2Control>("position");
            delta = Control<Vector2Control>("delta");
            press = Control<ButtonControl>("press");
        }
    }

    public class Mouse : Pointer
    {
        public ButtonControl leftButton { get; }
        public ButtonControl rightButton { get; }
        public ButtonControl middleButton { get; }
        public Vector2Control scroll { get; }
        public static new Mouse current { get; private set; } = new Mouse { name = "Mouse" };

        public Mouse()
        {
            leftButton = Control<ButtonControl>("leftButton");
            rightButton = Control<ButtonControl>("rightButton");
            middleButton = Control<ButtonControl>("middleButton");
            scroll = Control<Vector2Control>("scroll");
        }

        public void MakeCurrent() => current = this;

        /// <summary>Moves the pointer (the host moves it with this too); delta is the move.</summary>
        public void WarpCursorPosition(Vector2 position)
        {
            delta.Set(position - this.position.ReadValue());
            this.position.Set(position);
        }
    }

    public enum Key
    {
        None, Space, Enter, Tab, Backquote, Quote, Semicolon, Comma, Period, Slash, Backslash, LeftBracket, RightBracket, Minus, Equals,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Digit1, Digit2, Digit3, Digit4, Digit5, Digit6, Digit7, Digit8, Digit9, Digit0,
        LeftShift, RightShift, LeftAlt, RightAlt, LeftCtrl, RightCtrl, LeftMeta, RightMeta, ContextMenu,
        Escape, LeftArrow, RightArrow, UpArrow, DownArrow, Backspace, PageDown, PageUp, Home, End, Insert, Delete, CapsLock,
        NumLock, PrintScreen, ScrollLock, Pause, NumpadEnter, NumpadDivide, NumpadMultiply, NumpadPlus, NumpadMinus, NumpadPeriod, NumpadEquals,
        Numpad0, Numpad1, Numpad2, Numpad3, Numpad4, Numpad5, Numpad6, Numpad7, Numpad8, Numpad9,
        F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
    }

    public class Keyboard : InputDevice
    {
        readonly Dictionary<Key, KeyControl> keys = new Dictionary<Key, KeyControl>();
        public static Keyboard current { get; private set; } = new Keyboard { name = "Keyboard" };

        public KeyControl this[Key key]
        {
            get
            {
                if (!keys.TryGetValue(key, out KeyControl k))
                {
                    string n = key.ToString();
                    keys[key] = k = Control<KeyControl>(char.ToLowerInvariant(n[0]) + n.Substring(1));
                    k.keyCode = key;
                }
                return k;
            }
        }

        public bool anyKeyIsPressed { get { foreach (KeyControl k in keys.Values) if (k.isPressed) return true; return false; } }
        public KeyControl spaceKey => this[Key.Space];
        public KeyControl enterKey => this[Key.Enter];
        public KeyControl escapeKey => this[Key.Escape];
        public KeyControl leftCtrlKey => this[Key.LeftCtrl];
        public KeyControl leftShiftKey => this[Key.LeftShift];
        public KeyControl leftAltKey => this[Key.LeftAlt];
        public KeyControl deleteKey => this[Key.Delete];
        public void MakeCurrent() => current = this;
    }
}

namespace UnityEngine.InputSystem.Controls
{
    public class AxisControl : InputControl<float> { }

    public class ButtonControl : AxisControl
    {
        int pressedFrame = -1, releasedFrame = -1;
        public float pressPoint { get; set; } = 0.5f;
        public bool isPressed => ReadValue() >= pressPoint;
        /// <summary>True in the frame after the press (input is read at a frame's start).</summary>
        public bool wasPressedThisFrame => pressedFrame == Time.frameCount;
        public bool wasReleasedThisFrame => releasedFrame == Time.frameCount;

        public override void Set(float newValue)
        {
            bool was = isPressed;
            base.Set(newValue);
            if (!was && isPressed) pressedFrame = Time.frameCount + 1;
            if (was && !isPressed) releasedFrame = Time.frameCount + 1;
        }

        /// <summary>Host: holds the button down / lets it go.</summary>
        public void Press() => Set(1);
        public void Release() => Set(0);
    }

    public class KeyControl : ButtonControl
    {
        public Key keyCode { get; internal set; }
    }

    public class Vector2Control : InputControl<Vector2>
    {
        public float x => ReadValue().x;
        public float y => ReadValue().y;
    }
}
