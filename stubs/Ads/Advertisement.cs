// Stand-in for Unity Ads (UnityEngine.Advertisements): there is no ad network here, so an ad is never ready;
// Show shows nothing and reports ShowResult.Failed to the callback it was given (the game's no-ad path runs).
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback { get; set; }
    }

    public static class Advertisement
    {
        public static bool isInitialized { get; private set; }

        public static void Initialize(string gameId, bool testMode) { isInitialized = true; }

        public static bool IsReady() { return false; }
        public static bool IsReady(string placementId) { return false; }

        public static void Show() { Show(null, null); }
        public static void Show(string placementId, ShowOptions showOptions)
        {
            if (showOptions != null && showOptions.resultCallback != null) showOptions.resultCallback(ShowResult.Failed);
        }
    }
}
