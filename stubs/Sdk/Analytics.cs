// Stand-in for Unity Analytics (UnityEngine.Analytics: Analytics, AnalyticsEvent, AnalyticsResult;
// UnityEngine.Analytics.Experimental: AnalyticsEvent). Nothing is sent: every event is kept in
// AnalyticsRecorder.Events (a stand-in API) and written to Debug.Log.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok, NotInitialized, AnalyticsDisabled, TooManyItems, SizeLimitReached, TooManyRequests, InvalidData, UnsupportedPlatform }

    /// <summary>Stand-in: the events sent so far, in order, with a copy of their data.</summary>
    public static class AnalyticsRecorder
    {
        public static readonly List<(string Name, Dictionary<string, object> Data)> Events = new List<(string, Dictionary<string, object>)>();

        internal static AnalyticsResult Record(string name, IDictionary<string, object> data, string key = null, object value = null)
        {
            var copy = data == null ? new Dictionary<string, object>() : new Dictionary<string, object>(data);
            if (key != null && value != null) copy[key] = value;
            Events.Add((name, copy));
            Debug.Log("Analytics event '" + name + "' " + string.Join(", ", copy.Select(kv => kv.Key + "=" + kv.Value)));
            // Every call returns Ok, while Unity Analytics can refuse an event and return another
            // result, for example when it has too many parameters or analytics is disabled.
            return AnalyticsResult.Ok;
        }
    }

    public static class Analytics
    {
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return AnalyticsRecorder.Record(customEventName, eventData);
        }
    }

    public static class AnalyticsEvent
    {
        public static AnalyticsResult LevelComplete(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("level_complete", eventData, "level_name", levelName);
        }

        public static AnalyticsResult LevelFail(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("level_fail", eventData, "level_name", levelName);
        }
    }
}

namespace UnityEngine.Analytics.Experimental
{
    public static class AnalyticsEvent
    {
        public static AnalyticsResult FirstInteraction(string actionId = null, IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("first_interaction", eventData, "action_id", actionId);
        }

        public static AnalyticsResult GameStart(IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("game_start", eventData);
        }

        public static AnalyticsResult GameOver(string name = null, IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("game_over", eventData, "name", name);
        }

        public static AnalyticsResult LevelStart(string levelName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsRecorder.Record("level_start", eventData, "level_name", levelName);
        }
    }
}
