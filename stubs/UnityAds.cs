// Stand-in for Unity Ads (UnityEngine.Advertisements). No ad network is reached: a shown video reports
// Finished to its callback on the next frame, as a watched video would.
using System;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        static bool initialized;
        /// <summary>Host side: how many videos were shown.</summary>
        public static int shown;

        public static bool isSupported { get { return true; } }

        public static void Initialize(string gameId)
        {
            initialized = true;
        }

        public static bool IsReady()
        {
            return initialized;
        }

        public static void Show(ShowOptions options)
        {
            shown++;
            Engine.NextFrame(() => options.resultCallback(ShowResult.Finished));
        }

        internal static void Reset()
        {
            initialized = false;
            shown = 0;
        }
    }
}
