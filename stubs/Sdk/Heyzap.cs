// Stand-in for the Heyzap ads SDK (namespace Heyzap): HeyzapAds, HZIncentivizedAd, HZInterstitialAd.
// No ad network: ads are available unless the env var ADS_UNAVAILABLE=1 is set or a test sets
// HeyzapAds.Available = false. Show() logs and reports the ad's states to the display listener
// synchronously: rewarded "show", "incentivized_result_complete", "hide"; interstitial "show", "hide".
// When no ad is available Show() reports "failed".
using System;
using UnityEngine;

namespace Heyzap
{
    public class HeyzapAds
    {
        public const int FLAG_NO_OPTIONS = 0;

        public delegate void NetworkCallbackListener(string network, string callback);

        /// <summary>Stand-in setting: whether ads are ready to show.</summary>
        public static bool Available = Environment.GetEnvironmentVariable("ADS_UNAVAILABLE") != "1";
        /// <summary>Stand-in: the publisher id given to Start (null until started).</summary>
        public static string PublisherId { get; private set; }
        public static bool DebugLogs { get; private set; }

        static NetworkCallbackListener networkListener;

        public static void Start(string publisherId, int options)
        {
            PublisherId = publisherId;
            Debug.Log("Heyzap started (stand-in), options " + options);
        }

        public static void ShowDebugLogs() { DebugLogs = true; }

        public static void ShowMediationTestSuite()
        {
            Debug.Log("Heyzap mediation test suite (stand-in): ads " + (Available ? "available" : "unavailable"));
        }

        public static void SetNetworkCallbackListener(NetworkCallbackListener listener) { networkListener = listener; }

        // Runs one ad: logs it, then reports each state to the listener (and the network listener).
        internal static void RunAd(string kind, Action<string, string> listener, params string[] states)
        {
            if (!Available) states = new[] { "failed" };
            else Debug.Log("Heyzap: showing " + kind + " ad (stand-in)");
            foreach (var state in states)
            {
                if (networkListener != null) networkListener("stand-in", state);
                if (listener != null) listener(state, "default");
            }
        }
    }

    public class HZIncentivizedAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        static AdDisplayListener listener;
        /// <summary>Stand-in: number of rewarded ads shown.</summary>
        public static int ShownCount { get; private set; }

        public static void Fetch() { }
        public static bool IsAvailable() { return HeyzapAds.Available; }
        public static void SetDisplayListener(AdDisplayListener l) { listener = l; }

        public static void Show()
        {
            if (HeyzapAds.Available) ShownCount++;
            HeyzapAds.RunAd("rewarded", listener == null ? null : (s, t) => listener(s, t), "show", "incentivized_result_complete", "hide");
        }
    }

    public class HZInterstitialAd
    {
        public delegate void AdDisplayListener(string state, string tag);

        static AdDisplayListener listener;
        /// <summary>Stand-in: number of interstitials shown.</summary>
        public static int ShownCount { get; private set; }

        public static bool IsAvailable() { return HeyzapAds.Available; }
        public static void SetDisplayListener(AdDisplayListener l) { listener = l; }

        public static void Show()
        {
            if (HeyzapAds.Available) ShownCount++;
            HeyzapAds.RunAd("interstitial", listener == null ? null : (s, t) => listener(s, t), "show", "hide");
        }
    }
}
