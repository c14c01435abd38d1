// Stand-in for the Input System's actions (InputAction and its CallbackContext, maps, assets, references, bindings); the host fires them by name.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public struct InputBinding
    {
        public string path;

        /// <summary>The control's name in words: "&lt;Keyboard&gt;/leftArrow" gives "Left Arrow", "&lt;Keyboard&gt;/a" gives "A".</summary>
        public string ToDisplayString()
        {
            string control = path.Substring(path.LastIndexOf('/') + 1);
            var words = new StringBuilder();
            foreach (char c in control)
            {
                if (char.IsUpper(c) && words.Length > 0) words.Append(' ');
                words.Append(words.Length == 0 ? char.ToUpperInvariant(c) : c);
            }
            return words.ToString();
        }
    }

    public sealed class InputAction
    {
        /// <summary>What a callback gets: the phase it was fired in and the value at that moment.</summary>
        public struct CallbackContext
        {
            readonly InputActionPhase ph;
            readonly object val;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action; ph = phase; val = value;
            }

            public InputAction action { get; }
            public bool started => ph == InputActionPhase.Started;
            public bool performed => ph == InputActionPhase.Performed;
            public bool canceled => ph == InputActionPhase.Canceled;

            /// <summary>The value fired (a float for a button, a Vector2 for the wheel); a number read as a float, nothing as default.</summary>
            public TValue ReadValue<TValue>() where TValue : struct
                => val is TValue t ? t : val == null ? default : (TValue)Convert.ChangeType(val, typeof(TValue), CultureInfo.InvariantCulture);
        }

        readonly List<InputBinding> bindingList = new List<InputBinding>();
        bool enabled;
        bool inProgress;

        public InputAction(string name) { this.name = name; }

        public string name { get; }
        internal InputActionMap actionMap { get; set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>Adds a binding (a control path such as "&lt;Keyboard&gt;/space"); the host uses it to describe the action.</summary>
        public void AddBinding(string path) => bindingList.Add(new InputBinding { path = path });

        public void Enable() => enabled = true;

        /// <summary>Turns the action off; one held down is let go first.</summary>
        public void Disable()
        {
            if (inProgress) Fire(InputActionPhase.Canceled, 0f);
            enabled = false;
        }

        /// <summary>Host: a button press — started then performed with 1.</summary>
        public void Press()
        {
            Fire(InputActionPhase.Started, 1f);
            Fire(InputActionPhase.Performed, 1f);
        }

        /// <summary>Host: a button release — canceled with 0.</summary>
        public void Release() => Fire(InputActionPhase.Canceled, 0f);

        /// <summary>Host: fires this phase with the value (a float, a Vector2 ...); nothing happens while disabled.</summary>
        public void Fire(InputActionPhase phase, object value)
        {
            if (!enabled) return;
            inProgress = phase == InputActionPhase.Started || phase == InputActionPhase.Performed;
            var ctx = new CallbackContext(this, phase, value);
            if (phase == InputActionPhase.Started) started?.Invoke(ctx);
            else if (phase == InputActionPhase.Performed) performed?.Invoke(ctx);
            else if (phase == InputActionPhase.Canceled) canceled?.Invoke(ctx);
            actionMap?.RaiseTriggered(ctx);
        }
    }

    public sealed class InputActionMap
    {
        readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name) { this.name = name; }

        public string name { get; }
        internal IReadOnlyList<InputAction> actions => actionList;
        internal event Action<InputAction.CallbackContext> actionTriggered;

        internal void RaiseTriggered(InputAction.CallbackContext ctx) => actionTriggered?.Invoke(ctx);

        /// <summary>Host: puts an existing action (one the host presses by name) into this map.</summary>
        public InputAction AddAction(InputAction action)
        {
            action.actionMap = this;
            if (!actionList.Contains(action)) actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string actionName) => actionList.FirstOrDefault(a => string.Equals(a.name, actionName, StringComparison.OrdinalIgnoreCase));
    }

    public class InputActionAsset : ScriptableObject
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        internal IReadOnlyList<InputActionMap> actionMaps => maps;

        /// <summary>Adds a map to the asset (the host builds assets with this).</summary>
        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name);
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string mapName) => maps.FirstOrDefault(m => string.Equals(m.name, mapName, StringComparison.OrdinalIgnoreCase));

        /// <summary>The action of that name in any map.</summary>
        public InputAction FindAction(string actionName) => maps.Select(m => m.FindAction(actionName)).FirstOrDefault(a => a != null);

        internal void Enable() { foreach (InputAction a in maps.SelectMany(m => m.actions)) a.Enable(); }
        internal void Disable() { foreach (InputAction a in maps.SelectMany(m => m.actions)) a.Disable(); }
    }

    public class InputActionReference : ScriptableObject
    {
        public InputAction action { get; private set; }

        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.action = action;
            reference.name = action.name;
            return reference;
        }
    }
}
