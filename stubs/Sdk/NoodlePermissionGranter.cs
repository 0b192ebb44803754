// Stand-in for the NoodlePermissionGranter Android runtime-permission plugin (global namespace).
// The device's permission state is the static Granted (true unless the env var PERMISSION_DENIED=1
// is set; tests may set it). Requesting the permission grants it and reports true to the callback.
using System;
using UnityEngine;

public class NoodlePermissionGranter
{
    public enum NoodleAndroidPermission { WriteExternalStorage }

    /// <summary>Stand-in setting: whether the permission is granted on the device.</summary>
    public static bool Granted = Environment.GetEnvironmentVariable("PERMISSION_DENIED") != "1";

    public static Action<bool> PermissionRequestCallback;

    public static bool CheckPermission(NoodleAndroidPermission permission) { return Granted; }

    public static void GrantPermission(NoodleAndroidPermission permission)
    {
        Granted = true;
        Debug.Log("Permission " + permission + " granted (stand-in)");
        if (PermissionRequestCallback != null) PermissionRequestCallback(true);
    }
}
