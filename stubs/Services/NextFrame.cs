// Stand-in plumbing (not a library type): runs the outside services' answers on the player loop, one frame later.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    internal static class NextFrame
    {
        static readonly List<Action> queued = new List<Action>();
        static readonly List<Func<bool>> polls = new List<Func<bool>>();
        static bool hooked;

        static void Hook()
        {
            if (hooked) return;
            hooked = true;
            EngineLoop.PreUpdate += Run;
        }

        /// <summary>Runs the action at the start of the next frame.</summary>
        public static void Post(Action action) { Hook(); lock (queued) queued.Add(action); }

        /// <summary>Calls the poll at the start of every frame until it returns true.</summary>
        public static void Poll(Func<bool> poll) { Hook(); lock (polls) polls.Add(poll); }

        static void Run()
        {
            Action[] now;
            lock (queued) { now = queued.ToArray(); queued.Clear(); }
            foreach (Action a in now)
            {
                try { a(); }
                catch (Exception e) { Debug.LogException(e); }
            }
            Func<bool>[] p;
            lock (polls) p = polls.ToArray();
            foreach (Func<bool> f in p)
            {
                bool done;
                try { done = f(); }
                catch (Exception e) { Debug.LogException(e); done = true; }
                if (done) lock (polls) polls.Remove(f);
            }
        }
    }
}
