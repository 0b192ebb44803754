/*
 * Lowers rendering cost once per session in device builds. On the next frame it turns off
 * anti-aliasing and sets the resolution to match a target DPI, logging DPI and size before and
 * after.
 */
using UnityEngine;

public class LowEndDevice : MonoSingleton<LowEndDevice> {

    public static bool AndroidResLowered;
        
    public static float ScreenSize { get; private set; }

    public static event System.Action LowEndDetected;

    public void CheckLowEnd()
    {
        IsLowEnd = false;
        if (Application.isEditor)
            return;
        if (AndroidResLowered)
            return;

        Debug.Log("Initial DPI: " + Screen.dpi + ", Width: " + Screen.currentResolution.width + ", Height: " + Screen.currentResolution.height +", Physical Screen Size: "+CustUtils.PhysicalScreenSize);
        StartCoroutine(CustUtils.NextFrame(() => {
            QualitySettings.antiAliasing = 0;
            ScreenSize = CustUtils.PhysicalScreenSize;
            // Target DPI is 175 for screens under 300 dpi and 280 otherwise, e.g. a 326-dpi screen
            // renders as if at 280.
            Vector2 res = CustUtils.DpiToResolution(Screen.dpi < 300 ? 175f : 280f);
            Screen.SetResolution((int)res.x, (int)res.y, true, 60);
            StartCoroutine(CustUtils.NextFrame(() => {
                Debug.Log("Set DPI: " + CustUtils.DpiFromResolution(res, LowEndDevice.ScreenSize) + ", Width: " + Screen.currentResolution.width + ", Height: " + Screen.currentResolution.height);
            }));

        }));
        if (Screen.dpi < 333)
            DisableObjects();
        // Set right away, before the deferred change runs, so a second call in the same frame also
        // returns early.
        AndroidResLowered = true;
    }

    public void DisableObjects()
    {

    }

    public static bool IsLowEnd = false;
}
