// Stand-in for the Input System's EnhancedTouch API (EnhancedTouchSupport, Touch, Finger); the host puts fingers down, moves and lifts them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public enum TouchPhase { None, Began, Moved, Ended, Canceled, Stationary }
}

namespace UnityEngine.InputSystem.EnhancedTouch
{
    public static class EnhancedTouchSupport
    {
        static int count;
        public static bool enabled => count > 0;
        public static void Enable() => count++;
        public static void Disable() { if (count > 0) count--; }
    }

    public class Finger
    {
        internal Finger(int index) { this.index = index; }
        public int index { get; }
        public bool isActive { get; internal set; }
        public Vector2 screenPosition => lastTouch.screenPosition;
        /// <summary>The touch in progress (also the one that just ended, inside onFingerUp); invalid otherwise.</summary>
        public Touch currentTouch { get; internal set; }
        public Touch lastTouch { get; internal set; }
    }

    public struct Touch
    {
        static readonly List<Finger> allFingers = new List<Finger>();
        static int nextTouchId = 1;

        public Finger finger { get; private set; }
        public TouchPhase phase { get; private set; }
        public Vector2 screenPosition { get; private set; }
        public Vector2 startScreenPosition { get; private set; }
        public Vector2 delta { get; private set; }
        public double time { get; private set; }
        public double startTime { get; private set; }
        public int touchId { get; private set; }
        public int tapCount => 0;
        public bool isTap => false;
        public bool valid => finger != null;
        public bool began => phase == TouchPhase.Began;
        public bool ended => phase == TouchPhase.Ended || phase == TouchPhase.Canceled;
        public bool inProgress => valid && !ended && phase != TouchPhase.None;
        public bool isInProgress => inProgress;

        public static event Action<Finger> onFingerDown;
        public static event Action<Finger> onFingerUp;
        public static event Action<Finger> onFingerMove;

        public static IReadOnlyList<Finger> fingers => allFingers;
        public static IReadOnlyList<Finger> activeFingers => allFingers.Where(f => f.isActive).ToArray();
        public static IReadOnlyList<Touch> activeTouches => allFingers.Where(f => f.isActive).Select(f => f.currentTouch).ToArray();

        static Finger FingerAt(int index)
        {
            while (allFingers.Count <= index) allFingers.Add(new Finger(allFingers.Count));
            return allFingers[index];
        }

        /// <summary>Host: puts finger index down at a screen position.</summary>
        public static void FingerDown(int index, Vector2 position)
        {
            Finger f = FingerAt(index);
            double now = Time.realtimeSinceStartupAsDouble;
            var t = new Touch { finger = f, phase = TouchPhase.Began, screenPosition = position, startScreenPosition = position, time = now, startTime = now, touchId = nextTouchId++ };
            f.isActive = true;
            f.currentTouch = f.lastTouch = t;
            if (EnhancedTouchSupport.enabled) onFingerDown?.Invoke(f);
        }

        /// <summary>Host: moves an active finger.</summary>
        public static void FingerMove(int index, Vector2 position)
        {
            Finger f = FingerAt(index);
            if (!f.isActive) return;
            Touch t = f.currentTouch;
            t.delta = position - t.screenPosition;
            t.screenPosition = position;
            t.phase = TouchPhase.Moved;
            t.time = Time.realtimeSinceStartupAsDouble;
            f.currentTouch = f.lastTouch = t;
            if (EnhancedTouchSupport.enabled) onFingerMove?.Invoke(f);
        }

        /// <summary>Host: lifts an active finger at a screen position.</summary>
        public static void FingerUp(int index, Vector2 position)
        {
            Finger f = FingerAt(index);
            if (!f.isActive) return;
            Touch t = f.currentTouch;
            t.delta = position - t.screenPosition;
            t.screenPosition = position;
            t.phase = TouchPhase.Ended;
            t.time = Time.realtimeSinceStartupAsDouble;
            f.isActive = false;
            f.currentTouch = f.lastTouch = t;
            if (EnhancedTouchSupport.enabled) onFingerUp?.Invoke(f);
            f.currentTouch = default;
        }
    }
}
