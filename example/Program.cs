// The host: does what the Unity player does for the game. It registers a builder per scene, starts
// scene 0, and reads commands (from --script FILE or standard input) that run the player loop,
// call what a scene's buttons and fields call, fire input actions and print the screen.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Example
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            string data = Path.Combine(Path.GetTempPath(), "game-data"), script = null;
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i] == "--data" && i + 1 < args.Length) data = args[++i];
                else if (args[i] == "--script" && i + 1 < args.Length) script = args[++i];
                else if (args[i] == "--no-steam") Steamworks.SteamAPI.ClientRunning = false;
            }

            ShellFirstOnPath();
            Scenes.RegisterAll();
            Scenes.RegisterAssets();
            EngineLoop.Init(Path.GetFullPath(data), typeof(Song).Assembly);
            SceneManager.LoadScene(0);
            EngineLoop.Step(EngineLoop.FrameTime);

            TextReader input = script != null ? new StreamReader(script) : Console.In;
            string line;
            while (!Application.hasQuit && (line = input.ReadLine()) != null)
            {
                line = line.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                try { Run(line); }
                catch (Exception e) { Console.WriteLine($"error: {(e is TargetInvocationException t ? t.InnerException : e).Message}"); }
            }
            Application.Quit();
            return 0;
        }

        /// <summary>Puts the stand-in of the desktop's opener (stubs/Shell/xdg-open, copied next to the host) first on PATH.</summary>
        public static void ShellFirstOnPath()
            => Environment.SetEnvironmentVariable("PATH", Path.Combine(AppContext.BaseDirectory, "Shell") + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

        public static void Run(string line)
        {
            string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            string arg = parts.Length > 1 ? string.Join(" ", parts.Skip(1)) : "";
            switch (parts[0])
            {
                case "wait": EngineLoop.Run(float.Parse(parts[1], CultureInfo.InvariantCulture)); break;
                case "call": Call(parts[1], parts.Skip(2).ToArray()); break;
                case "press": Scenes.Action(arg).Press(); break;
                case "release": Scenes.Action(arg).Release(); break;
                case "show": Show(); break;
                case "scene": SceneManager.LoadScene(int.Parse(parts[1])); EngineLoop.Step(EngineLoop.FrameTime); break;
                case "file": SFB.StandaloneFileBrowser.NextPaths = parts.Skip(1).ToList(); break;
                case "click": Click(parts.Skip(1).ToArray()); break;
                case "type": Type(parts[1], string.Join(" ", parts.Skip(2))); break;
                case "choose": Find<TMPro.TMP_Dropdown>(parts[1]).Choose(int.Parse(parts[2])); break;
                case "slide": Slide(parts[1], float.Parse(parts[2], CultureInfo.InvariantCulture)); break;
                case "point": Point(parts.Skip(1).ToArray()); break;
                case "touch": Touch(int.Parse(parts[1]), parts.Skip(2).ToArray()); break;
                case "quit": Application.Quit(); break;
                default: Console.WriteLine($"unknown command: {parts[0]}"); break;
            }
        }

        /// <summary>Prints each active text of the scene with its object's path.</summary>
        static void Show()
        {
            Console.WriteLine($"-- scene {SceneManager.GetActiveScene().buildIndex} ({SceneManager.GetActiveScene().name}), time {Time.time:0.00}s, screen {Screen.width}x{Screen.height}");
            foreach (TMPro.TMP_Text text in UnityEngine.Object.FindObjectsOfType<TMPro.TMP_Text>())
                if (text.enabled && !string.IsNullOrEmpty(text.text))
                    Console.WriteLine($"{Scenes.PathOf(text.transform)}: {text.GetParsedText().Replace("\n", " | ")}{(Off(text.transform) ? " (off)" : "")}");
        }

        static EventSystem Events => EventSystem.current ?? throw new ArgumentException("no EventSystem");

        /// <summary>Clicks (through the EventSystem, as the pointer does) the Nth active object whose path ends with PATH, as `show` prints it.</summary>
        static void Click(string[] args)
        {
            bool counted = args.Length > 1 && int.TryParse(args[^1], out _);
            string path = string.Join(" ", counted ? args[..^1] : args);
            int n = counted ? int.Parse(args[^1]) : 1;
            GameObject target = UnityEngine.Object.FindObjectsOfType<Transform>().Select(t => t.gameObject)
                .Where(g => g.activeInHierarchy && ("/" + Scenes.PathOf(g.transform)).EndsWith("/" + path)).Skip(n - 1).FirstOrDefault()
                ?? throw new ArgumentException($"no active object {path}" + (n > 1 ? $" #{n}" : ""));
            Events.Click(target);
        }

        /// <summary>Selects the active input field whose path ends with PATH, replaces its text (change events fire) and ends the edit, as a user typing it does.</summary>
        static void Type(string path, string text)
        {
            TMPro.TMP_InputField field = Find<TMPro.TMP_InputField>(path);
            field.ActivateInputField();
            field.text = text;
            field.EndEdit();
        }

        /// <summary>Drags the active slider whose path ends with PATH to the value: pointer down on it, the value, pointer up.</summary>
        static void Slide(string path, float value)
        {
            UnityEngine.UI.Slider slider = Find<UnityEngine.UI.Slider>(path);
            EventSystem events = Events;
            events.MovePointerTo(slider.gameObject);
            var data = new PointerEventData(events) { button = PointerEventData.InputButton.Left, pointerPress = slider.gameObject };
            ExecuteEvents.Execute(slider.gameObject, data, ExecuteEvents.pointerDownHandler);
            slider.value = value;
            ExecuteEvents.Execute(slider.gameObject, data, ExecuteEvents.pointerUpHandler);
        }

        /// <summary>
        /// Moves the pointer to screen coordinates X Y (over no UI object), or onto the active object whose path ends with PATH,
        /// at the point X Y (default 0 0) of its own space: a UI object (under a canvas) is then under the pointer.
        /// </summary>
        static void Point(string[] args)
        {
            float F(int i) => args.Length > i ? float.Parse(args[i], CultureInfo.InvariantCulture) : 0;
            bool screen = args.Length == 2 && float.TryParse(args[0], NumberStyles.Float, CultureInfo.InvariantCulture, out _);
            Transform target = screen ? null : Find<Transform>(args[0]);
            bool ui = target != null && target.GetComponentInParent<Canvas>() != null;
            Vector3 point = screen ? new Vector3(F(0), F(1)) : target.TransformPoint(new Vector3(F(1), F(2)));
            UnityEngine.InputSystem.Mouse.current.WarpCursorPosition(ui || screen ? point : Camera.main.WorldToScreenPoint(point));
            Events.MovePointerTo(ui ? target.gameObject : null);
            Console.WriteLine($"pointer at {UnityEngine.InputSystem.Mouse.current.position.ReadValue()}");
        }

        /// <summary>Puts finger N down at screen coordinates X Y (as a touch screen does), or lifts it (`up`).</summary>
        static void Touch(int finger, string[] args)
        {
            if (args.Length > 0 && args[0] == "up")
                UnityEngine.InputSystem.EnhancedTouch.Touch.FingerUp(finger, UnityEngine.InputSystem.EnhancedTouch.Touch.fingers.ElementAtOrDefault(finger)?.screenPosition ?? default);
            else UnityEngine.InputSystem.EnhancedTouch.Touch.FingerDown(finger, new Vector2(float.Parse(args[0], CultureInfo.InvariantCulture), float.Parse(args[1], CultureInfo.InvariantCulture)));
        }

        /// <summary>The active component of that type whose object's path ends with PATH (`choose` a dropdown's option, `slide` a slider).</summary>
        static T Find<T>(string path) where T : Component
            => UnityEngine.Object.FindObjectsOfType<T>().FirstOrDefault(c => ("/" + Scenes.PathOf(c.transform)).EndsWith("/" + path))
               ?? throw new ArgumentException($"no active {typeof(T).Name} {path}");

        /// <summary>True when the text is a label of a control that cannot be used (not interactable).</summary>
        static bool Off(Transform t)
        {
            UnityEngine.UI.Selectable control = t.GetComponentInParent<UnityEngine.UI.Selectable>();
            return control != null && !control.IsInteractable();
        }

        /// <summary>Calls a public method of the active component of that type, or sets a static field or property.</summary>
        static void Call(string target, string[] args)
        {
            int dot = target.LastIndexOf('.');
            string typeName = target.Substring(0, dot), member = target.Substring(dot + 1);
            Type type = typeof(Song).Assembly.GetTypes().Concat(typeof(GameObject).Assembly.GetTypes()).FirstOrDefault(t => t.FullName == typeName || t.Name == typeName)
                ?? throw new ArgumentException($"no type {typeName}");
            object instance = null;
            MemberInfo[] members = type.GetMember(member, BindingFlags.Public | BindingFlags.Static | BindingFlags.Instance);
            if (members.Length == 0) throw new ArgumentException($"no member {member} on {typeName}");
            if (members.Any(m => !IsStatic(m)))
                instance = UnityEngine.Object.FindObjectsOfType(type).FirstOrDefault()
                    ?? throw new ArgumentException($"no active {typeName}");

            // of overloads, the one taking the arguments as text first: what a typed field passes
            MethodInfo method = members.OfType<MethodInfo>().OrderByDescending(m => m.GetParameters().Take(args.Length).All(p => p.ParameterType == typeof(string)))
                .FirstOrDefault(m => m.GetParameters().Count(p => !p.IsOptional) <= args.Length && m.GetParameters().Length >= args.Length);
            object result;
            if (method != null)
            {
                ParameterInfo[] ps = method.GetParameters();
                object[] values = ps.Select((p, i) => i < args.Length ? Convert(args[i], p.ParameterType) : p.DefaultValue).ToArray();
                result = method.Invoke(instance, values);
                if (result is System.Collections.IEnumerator routine && instance is MonoBehaviour mb) mb.StartCoroutine(routine);
            }
            else if (members[0] is PropertyInfo prop)
            {
                if (args.Length > 0) prop.SetValue(instance, Convert(args[0], prop.PropertyType));
                result = prop.GetValue(instance);
            }
            else if (members[0] is FieldInfo field)
            {
                if (args.Length > 0) field.SetValue(instance, Convert(args[0], field.FieldType));
                result = field.GetValue(instance);
            }
            else throw new ArgumentException($"cannot call {member}");
            if (method == null || method.ReturnType != typeof(void)) Console.WriteLine($"{target} = {result}");
        }

        static bool IsStatic(MemberInfo m) => m switch
        {
            MethodInfo mi => mi.IsStatic,
            FieldInfo fi => fi.IsStatic,
            PropertyInfo pi => (pi.GetMethod ?? pi.SetMethod).IsStatic,
            EventInfo ei => ei.AddMethod.IsStatic,
            _ => true
        };

        static object Convert(string value, Type type)
        {
            if (type == typeof(string)) return value;
            if (type.IsEnum) return Enum.Parse(type, value, true);
            if (type == typeof(bool)) return value == "1" || value.Equals("true", StringComparison.OrdinalIgnoreCase) || value == "on";
            return System.Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }
    }
}
