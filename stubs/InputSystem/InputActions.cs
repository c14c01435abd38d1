// Stand-in for the Input System's actions (InputAction and its CallbackContext, maps, assets, references, bindings); the host fires them by name.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace UnityEngine.InputSystem
{
    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }
    public enum InputActionType { Value, Button, PassThrough }

    public struct InputBinding
    {
        [Flags] public enum DisplayStringOptions { DontUseShortDisplayNames = 1, DontOmitDevice = 2, DontIncludeInteractions = 4, IgnoreBindingOverrides = 8 }

        public string name;
        public string path;
        public string overridePath;
        public string interactions;
        public string processors;
        public string groups;
        public string action;

        public InputBinding(string path, string action = null, string groups = null, string processors = null, string interactions = null, string name = null)
        {
            this.path = path; this.action = action; this.groups = groups; this.processors = processors; this.interactions = interactions; this.name = name;
            overridePath = null;
        }

        public string effectivePath => overridePath ?? path;

        /// <summary>The control's name in words: "&lt;Keyboard&gt;/leftArrow" gives "Left Arrow", "&lt;Keyboard&gt;/a" gives "A".</summary>
        public string ToDisplayString(DisplayStringOptions options = default, InputControl control = null) => InputControlPath.ToDisplayName(effectivePath);
        public override string ToString() => effectivePath ?? "";
    }

    public static class InputControlPath
    {
        public static string ToHumanReadableString(string path) => ToDisplayName(path);

        internal static string ToDisplayName(string path)
        {
            if (string.IsNullOrEmpty(path)) return "";
            string last = path.Split('/').Last(p => p.Length > 0).Trim('<', '>', '{', '}');
            if (last.Length == 1) return last.ToUpperInvariant();
            var words = new StringBuilder();
            for (int i = 0; i < last.Length; i++)
            {
                char c = last[i];
                if (i > 0 && (char.IsUpper(c) || (char.IsDigit(c) && !char.IsDigit(last[i - 1])))) words.Append(' ');
                words.Append(i == 0 ? char.ToUpperInvariant(c) : c);
            }
            return words.ToString();
        }
    }

    public sealed class InputAction : IDisposable
    {
        /// <summary>What a callback gets: the phase it was fired in and the value at that moment.</summary>
        public struct CallbackContext
        {
            readonly InputAction act;
            readonly InputActionPhase ph;
            readonly object val;
            readonly double at, since;

            /// <summary>Also for tests that call a handler directly.</summary>
            public CallbackContext(InputAction action, InputActionPhase phase, object value = null)
            {
                act = action; ph = phase; val = value;
                at = Time.realtimeSinceStartupAsDouble;
                since = action != null && action.startTime >= 0 ? action.startTime : at;
            }

            public InputAction action => act;
            public InputActionPhase phase => ph;
            public bool started => ph == InputActionPhase.Started;
            public bool performed => ph == InputActionPhase.Performed;
            public bool canceled => ph == InputActionPhase.Canceled;
            public double time => at;
            public double startTime => since;
            public double duration => at - since;
            public InputControl control => act?.activeControl;
            public TValue ReadValue<TValue>() where TValue : struct => InputValues.Convert<TValue>(val);
            public object ReadValueAsObject() => val;
            public bool ReadValueAsButton() => InputValues.IsPressed(val);
            public override string ToString() => $"{{ action={act?.name} phase={ph} value={val} }}";
        }

        readonly List<InputBinding> bindingList = new List<InputBinding>();
        object value;
        InputActionPhase currentPhase = InputActionPhase.Waiting;
        int performedFrame = -1, pressedFrame = -1, releasedFrame = -1;
        internal double startTime = -1;

        public InputAction(string name = null, InputActionType type = InputActionType.Value, string binding = null,
            string interactions = null, string processors = null, string expectedControlType = null)
        {
            this.name = name ?? "";
            this.type = type;
            this.interactions = interactions;
            this.processors = processors;
            this.expectedControlType = expectedControlType;
            if (binding != null) AddBinding(binding);
        }

        public string name { get; }
        public InputActionType type { get; }
        public Guid id { get; } = Guid.NewGuid();
        public string interactions { get; }
        public string processors { get; }
        public string expectedControlType { get; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        public bool enabled { get; private set; }
        public InputActionPhase phase => enabled ? currentPhase : InputActionPhase.Disabled;
        public InputControl activeControl => null;
        /// <summary>True in the frame (the next one, as input is read at a frame's start) after the action performed.</summary>
        public bool triggered => performedFrame == Time.frameCount;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        /// <summary>Adds a binding (a control path such as "&lt;Keyboard&gt;/space"); the host uses it to describe the action.</summary>
        public InputAction AddBinding(string path, string interactions = null, string processors = null, string groups = null)
        {
            bindingList.Add(new InputBinding(path, name, groups, processors, interactions));
            return this;
        }

        public string GetBindingDisplayString(int bindingIndex = -1)
        {
            if (bindingIndex >= 0) return bindingIndex < bindingList.Count ? bindingList[bindingIndex].ToDisplayString() : "";
            return string.Join(" | ", bindingList.Select(b => b.ToDisplayString()));
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            currentPhase = InputActionPhase.Waiting;
            InputSystem.enabledActions.Add(this);
        }

        public void Disable()
        {
            if (!enabled) return;
            if (currentPhase == InputActionPhase.Started || currentPhase == InputActionPhase.Performed) Fire(InputActionPhase.Canceled, null);
            enabled = false;
            InputSystem.enabledActions.Remove(this);
        }

        public void Dispose() => Disable();

        public TValue ReadValue<TValue>() where TValue : struct => InputValues.Convert<TValue>(value);
        public object ReadValueAsObject() => value;
        public bool IsPressed() => enabled && InputValues.IsPressed(value);
        public bool IsInProgress() => currentPhase == InputActionPhase.Started || currentPhase == InputActionPhase.Performed;
        public bool WasPressedThisFrame() => pressedFrame == Time.frameCount;
        public bool WasReleasedThisFrame() => releasedFrame == Time.frameCount;
        public bool WasPerformedThisFrame() => performedFrame == Time.frameCount;

        /// <summary>Host: a button press — started then performed with 1 (performed alone for a pass-through action).</summary>
        public bool Press()
        {
            if (!enabled) return false;
            if (type != InputActionType.PassThrough) Fire(InputActionPhase.Started, 1f);
            return Fire(InputActionPhase.Performed, 1f);
        }

        /// <summary>Host: a button release — canceled with 0 (performed with 0 for a pass-through action).</summary>
        public bool Release()
        {
            if (!enabled) return false;
            return Fire(type == InputActionType.PassThrough ? InputActionPhase.Performed : InputActionPhase.Canceled, 0f);
        }

        /// <summary>Host: fires exactly this phase with the value (a float, bool, Vector2 ...); nothing happens while disabled.</summary>
        public bool Fire(InputActionPhase phase, object value = null)
        {
            if (!enabled || phase == InputActionPhase.Disabled || phase == InputActionPhase.Waiting) return false;
            int inputFrame = Time.frameCount + 1;
            bool wasPressed = InputValues.IsPressed(this.value);
            this.value = phase == InputActionPhase.Canceled ? null : value;
            bool nowPressed = InputValues.IsPressed(this.value);
            if (!wasPressed && nowPressed) pressedFrame = inputFrame;
            if (wasPressed && !nowPressed) releasedFrame = inputFrame;
            if (phase == InputActionPhase.Started || (phase == InputActionPhase.Performed && currentPhase == InputActionPhase.Waiting))
                startTime = Time.realtimeSinceStartupAsDouble;
            currentPhase = phase;
            if (phase == InputActionPhase.Performed) performedFrame = inputFrame;
            var ctx = new CallbackContext(this, phase, phase == InputActionPhase.Canceled ? value : this.value);
            switch (phase)
            {
                case InputActionPhase.Started: started?.Invoke(ctx); break;
                case InputActionPhase.Performed: performed?.Invoke(ctx); break;
                case InputActionPhase.Canceled: canceled?.Invoke(ctx); break;
            }
            actionMap?.RaiseTriggered(ctx);
            if (phase == InputActionPhase.Canceled) { currentPhase = InputActionPhase.Waiting; startTime = -1; }
            return true;
        }

        public override string ToString() => actionMap == null ? name : actionMap.name + "/" + name;
    }

    /// <summary>Reads a stored value as the type a caller asks for.</summary>
    internal static class InputValues
    {
        internal static bool IsPressed(object v) => v switch
        {
            null => false,
            bool b => b,
            float f => f >= 0.5f,
            double d => d >= 0.5,
            int i => i != 0,
            Vector2 v2 => v2.magnitude >= 0.5f,
            _ => true,
        };

        internal static T Convert<T>(object v) where T : struct
        {
            if (v == null) return default;
            if (v is T t) return t;
            if (typeof(T) == typeof(bool)) return (T)(object)IsPressed(v);
            if (v is IConvertible && (typeof(T) == typeof(float) || typeof(T) == typeof(double) || typeof(T) == typeof(int)))
                return (T)System.Convert.ChangeType(v is bool b ? (b ? 1 : 0) : v, typeof(T), CultureInfo.InvariantCulture);
            throw new InvalidOperationException($"Cannot read value of type '{typeof(T).Name}' from a value of type '{v.GetType().Name}'");
        }
    }

    public sealed class InputActionMap : IEnumerable<InputAction>, IDisposable
    {
        readonly List<InputAction> actionList = new List<InputAction>();

        public InputActionMap(string name = null) { this.name = name ?? ""; }

        public string name { get; }
        public Guid id { get; } = Guid.NewGuid();
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;
        public bool enabled => actionList.Count > 0 && actionList.All(a => a.enabled);
        public event Action<InputAction.CallbackContext> actionTriggered;

        internal void RaiseTriggered(InputAction.CallbackContext ctx) => actionTriggered?.Invoke(ctx);

        /// <summary>Adds an action to the map (the host builds maps with this).</summary>
        public InputAction AddAction(string name, InputActionType type = InputActionType.Value, string binding = null)
        {
            var action = new InputAction(name, type, binding) { actionMap = this };
            actionList.Add(action);
            return action;
        }

        /// <summary>Host: puts an existing action (one the host presses by name) into this map.</summary>
        public InputAction AddAction(InputAction action)
        {
            action.actionMap = this;
            if (!actionList.Contains(action)) actionList.Add(action);
            return action;
        }

        public InputAction FindAction(string nameOrId, bool throwIfNotFound = false)
        {
            InputAction a = actionList.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId?.Trim('{', '}'));
            if (a == null && throwIfNotFound) throw new ArgumentException($"No action '{nameOrId}' in map '{name}'");
            return a;
        }

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public void Enable() { foreach (InputAction a in actionList) a.Enable(); }
        public void Disable() { foreach (InputAction a in actionList) a.Disable(); }
        public void Dispose() => Disable();
        public IEnumerator<InputAction> GetEnumerator() => actionList.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionAsset : ScriptableObject, IEnumerable<InputAction>
    {
        readonly List<InputActionMap> maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;
        public bool enabled => maps.Count > 0 && maps.All(m => m.enabled);

        /// <summary>Adds a map to the asset (the host builds assets with this).</summary>
        public InputActionMap AddActionMap(string name)
        {
            var map = new InputActionMap(name) { asset = this };
            maps.Add(map);
            return map;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            InputActionMap m = maps.FirstOrDefault(x => string.Equals(x.name, nameOrId, StringComparison.OrdinalIgnoreCase) || x.id.ToString() == nameOrId?.Trim('{', '}'));
            if (m == null && throwIfNotFound) throw new ArgumentException($"No action map '{nameOrId}' in asset '{name}'");
            return m;
        }

        /// <summary>Finds "action" in any map, or "map/action".</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash > 0) found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else found = maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in asset '{name}'");
            return found;
        }

        public InputAction this[string actionNameOrId] => FindAction(actionNameOrId, true);
        public void Enable() { foreach (InputActionMap m in maps) m.Enable(); }
        public void Disable() { foreach (InputActionMap m in maps) m.Disable(); }
        public IEnumerator<InputAction> GetEnumerator() => maps.SelectMany(m => m.actions).GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public class InputActionReference : ScriptableObject
    {
        InputAction referenced;
        public InputAction action => referenced;
        public InputActionAsset asset => referenced?.actionMap?.asset;
        public void Set(InputAction action) { referenced = action; name = action == null ? "" : action.ToString(); }
        public static InputActionReference Create(InputAction action)
        {
            var reference = CreateInstance<InputActionReference>();
            reference.Set(action);
            return reference;
        }
        public InputAction ToInputAction() => referenced;
        public static implicit operator InputAction(InputActionReference reference) => reference?.action;
    }

    public static partial class InputSystem
    {
        internal static readonly List<InputAction> enabledActions = new List<InputAction>();

        /// <summary>Host: the enabled actions with this name ("action" or "map/action", case-insensitive).</summary>
        public static InputAction[] FindEnabledActions(string name)
            => enabledActions.Where(a => string.Equals(a.name, name, StringComparison.OrdinalIgnoreCase)
                                         || string.Equals(a.ToString(), name, StringComparison.OrdinalIgnoreCase)).ToArray();

        /// <summary>Host: presses every enabled action with this name; returns how many fired.</summary>
        public static int PressAction(string name) => FindEnabledActions(name).Count(a => a.Press());
        /// <summary>Host: releases every enabled action with this name; returns how many fired.</summary>
        public static int ReleaseAction(string name) => FindEnabledActions(name).Count(a => a.Release());
        /// <summary>Host: fires one phase with a value on every enabled action with this name; returns how many fired.</summary>
        public static int FireAction(string name, InputActionPhase phase, object value) => FindEnabledActions(name).Count(a => a.Fire(phase, value));
    }
}
