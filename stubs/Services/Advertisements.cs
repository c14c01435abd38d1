// Stand-in for Unity Ads (UnityEngine.Advertisements): initialises, never has an ad ready and never shows one.
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public interface IUnityAdsListener
    {
        void OnUnityAdsReady(string placementId);
        void OnUnityAdsDidError(string message);
        void OnUnityAdsDidStart(string placementId);
        void OnUnityAdsDidFinish(string placementId, ShowResult showResult);
    }

    public static class Advertisement
    {
        static readonly List<IUnityAdsListener> listeners = new List<IUnityAdsListener>();
        public static bool isInitialized { get; private set; }
        public static bool isSupported => false;
        public static bool isShowing => false;
        public static void Initialize(string gameId, bool testMode = false) => isInitialized = true;
        public static void AddListener(IUnityAdsListener listener) { if (!listeners.Contains(listener)) listeners.Add(listener); }
        public static void RemoveListener(IUnityAdsListener listener) => listeners.Remove(listener);
        public static bool IsReady(string placementId = null) => false;

        /// <summary>No ad is shown: the listeners hear on the next frame that it failed.</summary>
        public static void Show(string placementId = null)
        {
            NextFrame.Post(() =>
            {
                foreach (IUnityAdsListener l in listeners.ToArray()) l.OnUnityAdsDidFinish(placementId, ShowResult.Failed);
            });
        }
    }
}
