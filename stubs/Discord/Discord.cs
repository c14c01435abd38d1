// Stand-in for the Discord GameSDK (C# binding): accepts and keeps the rich-presence activity; callbacks run in RunCallbacks.
using System;
using System.Collections.Generic;

namespace Discord
{
    public enum Result { Ok = 0, ServiceUnavailable = 1, InvalidVersion = 2, LockFailed = 3, InternalError = 4, InvalidPayload = 5, NotRunning = 26 }

    public enum CreateFlags { Default = 0, NoRequireDiscord = 1 }
    public struct ActivityAssets { public string LargeImage; }

    public struct Activity
    {
        public string State;
        public string Details;
        public ActivityAssets Assets;
    }

    public class Discord : IDisposable
    {
        readonly ActivityManager activityManager;
        internal readonly List<Action> callbacks = new List<Action>();
        public Discord(long clientId, ulong flags) => activityManager = new ActivityManager(this);

        public ActivityManager GetActivityManager() => activityManager;

        /// <summary>Runs the answers queued since the last call.</summary>
        public void RunCallbacks()
        {
            Action[] now = callbacks.ToArray();
            callbacks.Clear();
            foreach (Action a in now) a();
        }

        public void Dispose() { }
    }

    public class ActivityManager
    {
        public delegate void UpdateActivityHandler(Result result);
        public delegate void ClearActivityHandler(Result result);

        readonly Discord discord;
        internal ActivityManager(Discord discord) => this.discord = discord;

        /// <summary>For the host and tests: the activity last set through any ActivityManager (null once cleared).</summary>
        public static Activity? Current { get; private set; }

        public void UpdateActivity(Activity activity, UpdateActivityHandler callback)
        {
            Current = activity;
            discord.callbacks.Add(() => callback?.Invoke(Result.Ok));
        }

        public void ClearActivity(ClearActivityHandler callback)
        {
            Current = null;
            discord.callbacks.Add(() => callback?.Invoke(Result.Ok));
        }
    }
}
