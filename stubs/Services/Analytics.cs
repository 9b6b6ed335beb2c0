// Stand-in for the Unity Analytics service (UnityEngine.Analytics): events are printed.
namespace UnityEngine.Analytics
{
    public static class Analytics
    {
        /// <summary>
        /// Only prints the name; Unity Analytics sends the event and returns an AnalyticsResult.
        /// </summary>
        public static void CustomEvent(string _name) => Debug.Log("[analytics] " + _name);
    }

    public static class AnalyticsEvent
    {
        public static void LevelStart(int _level) => Analytics.CustomEvent("level_start " + _level);
        public static void LevelComplete(int _level) => Analytics.CustomEvent("level_complete " + _level);
        public static void LevelFail(int _level) => Analytics.CustomEvent("level_fail " + _level);
        public static void AdStart() => Analytics.CustomEvent("ad_start");
        public static void AdComplete() => Analytics.CustomEvent("ad_complete");
        public static void AdSkip() => Analytics.CustomEvent("ad_skip");
        public static void ScreenVisit(string _screen) => Analytics.CustomEvent("screen_visit " + _screen);
    }
}
