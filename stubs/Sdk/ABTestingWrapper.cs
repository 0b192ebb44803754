// Stand-in for Unity Analytics' A/B-testing helper (ABTestingWrapper; global namespace): reads
// RemoteSettings, giving the caller's default for a missing key.
using UnityEngine;

public static class ABTestingWrapper
{
    public static float GetFloat(string key, float defaultValue) { return RemoteSettings.GetFloat(key, defaultValue); }
    public static int GetInt(string key, int defaultValue) { return RemoteSettings.GetInt(key, defaultValue); }
    public static string GetString(string key, string defaultValue) { return RemoteSettings.GetString(key, defaultValue); }
}
