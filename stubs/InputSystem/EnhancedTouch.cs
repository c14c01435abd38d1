// Stand-in for the Input System's EnhancedTouch API (EnhancedTouchSupport, Touch, Finger); the host puts fingers down and lifts them.
using System;
using System.Collections.Generic;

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
        public Vector2 screenPosition => currentTouch.screenPosition;
        /// <summary>The touch in progress (also the one that just ended, inside onFingerUp).</summary>
        public Touch currentTouch { get; internal set; }
        internal bool down;
    }

    public struct Touch
    {
        static readonly List<Finger> allFingers = new List<Finger>();

        public Vector2 screenPosition { get; private set; }
        public double time { get; private set; }
        public double startTime { get; private set; }

        public static event Action<Finger> onFingerDown;
        public static event Action<Finger> onFingerUp;

        public static IReadOnlyList<Finger> fingers => allFingers;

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
            f.down = true;
            f.currentTouch = new Touch { screenPosition = position, time = now, startTime = now };
            if (EnhancedTouchSupport.enabled) onFingerDown?.Invoke(f);
        }

        /// <summary>Host: lifts a finger that is down at a screen position.</summary>
        public static void FingerUp(int index, Vector2 position)
        {
            Finger f = FingerAt(index);
            if (!f.down) return;
            f.down = false;
            f.currentTouch = new Touch { screenPosition = position, time = Time.realtimeSinceStartupAsDouble, startTime = f.currentTouch.startTime };
            if (EnhancedTouchSupport.enabled) onFingerUp?.Invoke(f);
        }
    }
}
