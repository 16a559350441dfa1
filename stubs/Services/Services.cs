// Stand-ins for Unity's services that are not rebuilt: Unity Ads (no ad is ever ready unless a
// test's own call says so), Analytics and crash reporting (they only record), and the social
// platforms namespace the game imports.
using System;
using System.Collections.Generic;

namespace UnityEngine.Advertisements
{
    public enum ShowResult { Failed, Skipped, Finished }

    public class ShowOptions
    {
        public Action<ShowResult> resultCallback;
    }

    public static class Advertisement
    {
        /// <summary>For tests only: whether an ad is ready, and the result a shown ad reports (none: it never reports).</summary>
        public static bool testReady;
        public static ShowResult? testResult;

        public static bool IsReady() { return testReady; }
        public static bool IsReady(string placementId) { return testReady; }
        public static void Show(string placementId, ShowOptions options)
        {
            Debug.Log("Advertisement.Show " + placementId);
            if (testResult.HasValue && options != null && options.resultCallback != null) options.resultCallback(testResult.Value);
        }
        internal static void Reset() { testReady = false; testResult = null; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok }

    public static class Analytics
    {
        public static readonly List<string> events = new List<string>();
        public static AnalyticsResult CustomEvent(string name, IDictionary<string, object> data)
        {
            events.Add(name);
            Debug.Log("Analytics.CustomEvent " + name);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.CrashLog
{
    public static class CrashReporting
    {
        public static void Init(string id, string version, string deviceId) { Debug.Log("CrashReporting.Init"); }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser { }
}
