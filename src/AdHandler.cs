/*
 * Wraps the Heyzap SDK to show interstitial and rewarded video ads. It saves the time of the last
 * interstitial for each mode in PlayerPrefs, so interstitials respect intervals read from
 * RemoteSync. Start registers the SDK display listeners. The Accept* methods and
 * ShowIncentivizedAd store a reward action in OnRewardAdComplete, pause the game, duck the audio
 * and show the ad. The rewarded listener invokes that action on a completed view and restores
 * volume and pause. CheckShowInterstitial parks its continuation in OnInterstitialClose for the
 * interstitial listener to run on hide; in the editor, rewards are granted at once without any ad.
 */
using UnityEngine;
using Heyzap;
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Analytics;

public class AdHandler : MonoSingleton<AdHandler>
{
	public float garageInterstitialInterval;
	public float bonusXp;
	/// <summary>
	/// Fraction of CurrentXpToLevel granted by PercentageXpAdComplete, rounded up.
	/// </summary>
	public float percentageXp;

	/// <summary>
	/// Stored as the string of DateTime.ToBinary; with nothing saved, the default "0" decodes to
	/// DateTime.MinValue, so the first interval check passes.
	/// </summary>
	public static DateTime S_LastSinglePlayerInterstitial
    {
        get
        {
            return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("S_LastSinglePlayerInterstitial", "0")));
        }
        set
        {
            PlayerPrefs.SetString("S_LastSinglePlayerInterstitial", value.ToBinary().ToString());
        }
    }

    /// <summary>
    /// Same encoding as the single-player stamp; CheckShowInterstitial requires both stamps to be
    /// old enough, whichever mode is being played.
    /// </summary>
    public static DateTime S_LastMultiPlayerInterstitial
    {
        get
        {
            return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("S_LastMultiPlayerInterstitial", "0")));
        }
        set
        {
            PlayerPrefs.SetString("S_LastMultiPlayerInterstitial", value.ToBinary().ToString());
        }
    }

    /// <summary>
    /// Unlike the other stamps, a missing value is saved as now on first read, so the garage
    /// interval starts counting from that read instead of passing at once.
    /// </summary>
    public static DateTime S_LastGarageInterstitial
    {
        get
        {
            var lastTimeFound = PlayerPrefs.GetString("S_LastGarageInterstitial", string.Empty);

            if (lastTimeFound == string.Empty)
            {
                return S_LastGarageInterstitial = DateTime.Now;
            }
            else
            {
                return DateTime.FromBinary(Convert.ToInt64(lastTimeFound));
            }
        }
        set
        {
            PlayerPrefs.SetString("S_LastGarageInterstitial", value.ToBinary().ToString());
        }
    }

    /// <summary>
    /// Reads true (stored 1) until false is saved.
    /// </summary>
    public static bool S_FirstSinglePlayerInterstitial
    {
        get
        {
            return PlayerPrefs.GetInt("S_FirstSinglePlayerInterstitial", 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("S_FirstSinglePlayerInterstitial", value ? 1 : 0);
        }
    }

    public static bool S_FirstMultiPlayerInterstitial
    {
        get
        {
            return PlayerPrefs.GetInt("S_FirstMultiPlayerInterstitial", 1) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("S_FirstMultiPlayerInterstitial", value ? 1 : 0);
        }
    }

    /// <summary>
    /// Set true just before an ad is shown; cleared by the interstitial hide state or by a rewarded
    /// result state in SetCallbacks.
    /// </summary>
    public static bool AdActive { get; private set; }

    /// <summary>
    /// Continuation for the interstitial on screen; the interstitial listener invokes it on "hide",
    /// and each CheckShowInterstitial that shows an ad overwrites it.
    /// </summary>
    public static System.Action OnInterstitialClose;
	/// <summary>
	/// Reward action for the next completed rewarded video; every Accept* or ShowIncentivizedAd
	/// call overwrites it, and only incentivized_result_complete or the editor path invokes it.
	/// </summary>
	public static System.Action OnRewardAdComplete;

	public enum AdType
    {
        Interstitial,
        BonusXp
    }

    /// <summary>
    /// Caller action saved by AcceptBonusXpOffer and run by BonusXpAdComplete.
    /// </summary>
    private System.Action bonusXpCallback;

    /// <summary>
    /// SetCallbacks registers the listeners before any ad can be shown, so display states reach
    /// this class; a rewarded ad is then fetched if none is loaded.
    /// </summary>
    void Start()
	{
        HeyzapAds.ShowDebugLogs();
		HeyzapAds.NetworkCallbackListener networkCallbackListener = (string network, string callback) =>
		{
			// Use this to listen to different callbacks. For example, you can use this to log network failures or track video start/finish events
		};
		HeyzapAds.SetNetworkCallbackListener (networkCallbackListener);

        HeyzapAds.Start("YOUR_HEYZAP_PUBLISHER_ID", HeyzapAds.FLAG_NO_OPTIONS);

        SetCallbacks();

        if (!HZIncentivizedAd.IsAvailable())
            HZIncentivizedAd.Fetch();
    }

    /// <summary>
    /// Shows an ad only when both mode timers exceed their RemoteSync intervals, no-ads was not
    /// bought, the app is not in the editor, an ad is loaded and UI_Garage.S_ShowGarageNuf is
    /// false. For example, with a 120 s interval and the last multiplayer ad 90 s ago, it returns
    /// false even in single player. onFinish runs either way: later on the ad's hide, or right
    /// here. The return value tells which.
    /// </summary>
    public bool CheckShowInterstitial(bool singlePlayer, System.Action onFinish = null)
    {
        bool canShowSingle = (DateTime.Now - S_LastSinglePlayerInterstitial).TotalSeconds > RemoteSync.SinglePlayerInterstitialInterval;
        bool canShowMulti = (DateTime.Now - S_LastMultiPlayerInterstitial).TotalSeconds > RemoteSync.MultiplayerInterstitialInterval;

        if (!HtrStore.S_NoAdsBought && !Application.isEditor && (canShowSingle && canShowMulti) && HZInterstitialAd.IsAvailable() && !UI_Garage.S_ShowGarageNuf)
		{
            Analytics.CustomEvent("eorInterstitial", new Dictionary<string, object>());

            // Only the current mode's stamp is reset, although both stamps gate the next ad.
            if (singlePlayer)
                S_LastSinglePlayerInterstitial = DateTime.Now;
            else
                S_LastMultiPlayerInterstitial = DateTime.Now;

            Debug.Log("Showing Interstitial");

            // Assigned before Show so that the hide state runs this caller's continuation.
            OnInterstitialClose = onFinish;

            AdActive = true;

			HZInterstitialAd.Show();

            return true;
		}
        else
        {
            Debug.Log("Not showing Interstitial");

            if (onFinish != null)
            {
                onFinish.Invoke();
            }

            return false;
        }
    }

    /// <summary>
    /// Stamping both interstitial timers keeps an interstitial from following the rewarded ad
    /// straight away. callback must not be null, because BonusXpAdComplete invokes it without a
    /// check.
    /// </summary>
    public void AcceptBonusXpOffer(System.Action callback)
    {
        S_LastSinglePlayerInterstitial = S_LastMultiPlayerInterstitial = DateTime.Now;

        bonusXpCallback = callback;

        // Routing through BonusXpAdComplete restores volume, AdActive and pause after the caller's
        // callback.
        OnRewardAdComplete = BonusXpAdComplete;

        // In the editor the reward is granted at once and no ad is shown.
        if (Application.isEditor)
        {
            OnRewardAdComplete.Invoke();
        }
        else
        {
            // With no ad to show, the offer's pause ends when the message is closed.
            if (!HZIncentivizedAd.IsAvailable())
            {
                PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Sorry", null, "Ad not currently available", string.Empty, PopupWindowContainer.PopupIDs.SingleOption, () => { HtrGame.Paused = false; }, null));
                return;
            }

            AdActive = true;

            HtrGame.Paused = true;

            // Game music is paused and volume ducked to 0.01; the listeners set the volume back to
            // 1.
            AudioController.PauseCategory("Music_Game", 0f);
            AudioController.SetGlobalVolume(0.01f);
            HZIncentivizedAd.Show();
        }
    }

    /// <summary>
    /// Called from the rewarded listener on a completed view; the caller's callback runs while the
    /// game is still paused.
    /// </summary>
    void BonusXpAdComplete()
    {
        bonusXpCallback.Invoke();

        AudioController.SetGlobalVolume(1f);

        AdActive = false;

        HtrGame.Paused = false;
    }

    /// <summary>
    /// Like AcceptBonusXpOffer, except that with no ad loaded it returns silently, leaving the
    /// timers stamped and OnRewardAdComplete set.
    /// </summary>
    public void AcceptPercentageXpOffer()
    {
        S_LastSinglePlayerInterstitial = S_LastMultiPlayerInterstitial = DateTime.Now;

        OnRewardAdComplete = PercentageXpAdComplete;

        if (Application.isEditor)
        {
            OnRewardAdComplete.Invoke();
        }
        else
        {
            if (HZIncentivizedAd.IsAvailable())
            {
                AdActive = true;

                HtrGame.Paused = true;

                AudioController.SetGlobalVolume(0.01f);
                AudioController.PauseCategory("Music_Game", 0f);
                HZIncentivizedAd.Show();
            }
        }
    }

    void PercentageXpAdComplete()
    {
        // Example: CurrentXpToLevel 250 and percentageXp 0.15 give 37.5, which rounds up to 38 XP.
        HtrGame.S_Xp += Mathf.CeilToInt((HtrGame.CurrentXpToLevel * percentageXp));

        UI_MainMenu.Inst.UpdateXpSlider();

        AudioController.SetGlobalVolume(1f);

        AdActive = false;

        HtrGame.Paused = false;
    }

    /// <summary>
    /// The reward goes to AdWatched on the UI_FreeCars instance present at call time; if no ad is
    /// loaded, a popup is shown and the game is not paused.
    /// </summary>
    public void AcceptFreeCarOffer()
    {
        S_LastSinglePlayerInterstitial = S_LastMultiPlayerInterstitial = DateTime.Now;

        OnRewardAdComplete = UI_FreeCars.Inst.AdWatched;

        if (Application.isEditor)
        {
            OnRewardAdComplete.Invoke();
        }
        else
        {
            if (!HZIncentivizedAd.IsAvailable())
            {
                PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Sorry", null, "Ad not currently available", string.Empty, PopupWindowContainer.PopupIDs.SingleOption, null, null));
                return;
            }

            AdActive = true;
            HtrGame.Paused = true;

            AudioController.SetGlobalVolume(0.01f);
            AudioController.PauseCategory("Music_Game", 0f);
            HZIncentivizedAd.Show();
        }
    }

    /// <summary>
    /// Unlike the Accept* methods, this leaves the interstitial timers alone, records adSource in
    /// Analytics, and also pauses menu music.
    /// </summary>
    public void ShowIncentivizedAd(System.Action onSuccess, string adSource = "Rewarded")
    {
        OnRewardAdComplete = onSuccess;

        if (Application.isEditor)
        {
            OnRewardAdComplete.Invoke();
        }
        else
        {
            if (!HZIncentivizedAd.IsAvailable())
            {
                PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Sorry", null, "Ad not currently available", string.Empty, PopupWindowContainer.PopupIDs.SingleOption, null, null));
                return;
            }

            var eventInfo = new Dictionary<string, object>();
            eventInfo.Add("Ad Source", adSource);
            Analytics.CustomEvent("Rewarded Ad", eventInfo);

            AdActive = true;
            HtrGame.Paused = true;

            AudioController.SetGlobalVolume(0.01f);
            AudioController.PauseCategory("Music_Game", 0f);
            AudioController.PauseCategory("Music_Menu", 0f);
            HZIncentivizedAd.Show();
        }
    }

    /// <summary>
    /// Each format gets one listener that branches on the SDK's state string with Equals; any other
    /// state is ignored.
    /// </summary>
    void SetCallbacks()
    {
        HZInterstitialAd.AdDisplayListener interstitialListener = (string adState, string adTag) =>
        {

            // As either ad appears, a garbage collection is forced and volume ducked; the hide or
            // result states undo the ducking.
            if (adState.Equals("show"))
            {
                System.GC.Collect();
                AudioController.SetGlobalVolume(0.01f);
            }

            if (adState.Equals("hide"))
            {
                if (HtrDebug.Inst.log)Debug.Log("HZInterstitialAd adState = hide");

                System.GC.Collect();
                AudioController.SetGlobalVolume(1f);

                // AdActive is cleared before the continuation runs, so the continuation sees no ad
                // active.
                AdActive = false;

                if (OnInterstitialClose != null)
                {
                    OnInterstitialClose.Invoke();
                }
            }

            if (adState.Equals("click"))
            {
                // If you are listening for ad clicks and opening an offer wall or other custom UI, make sure to close that here.
            }

            if (adState.Equals("failed"))
            {
                if (HtrDebug.Inst.log)Debug.LogError("HZInterstitialAd adState = failed");
            }

            if (adState.Equals("available"))
            {
                if (HtrDebug.Inst.log)Debug.Log("HZInterstitialAd adState = available");
                // Useful if you passed the 'no_fetch' flag when fetching your ad
            }

            if (adState.Equals("fetch_failed"))
            {
                if (HtrDebug.Inst.log)Debug.LogError("HZInterstitialAd adState = fetch_failed");
                // Useful if you passed the 'no_fetch' flag when fetching your ad
            }

            if (adState.Equals("audio_starting"))
            {
            }

            if (adState.Equals("audio_finished"))
            {
            }
        };
        HZInterstitialAd.SetDisplayListener(interstitialListener);

        HZIncentivizedAd.AdDisplayListener incentivizedListener = (string adState, string adTag) =>
        {
            if (adState.Equals("show"))
            {
                System.GC.Collect();
                AudioController.SetGlobalVolume(0.01f);
            }

            // Hide neither clears AdActive nor grants the reward; the result states below do that.
            // The game stays paused while UI_Continue.Inst.readyToContinue is true.
            if (adState.Equals("hide"))
            {
                if (HtrDebug.Inst.log) Debug.Log("HZIncentivizedAd adState = hide");
                AudioController.SetGlobalVolume(1f);

                if (!UI_Continue.Inst.readyToContinue)
                {
                    HtrGame.Paused = false;
                }
                
                // This callback indicates an ad is no longer on the screen.
                // You should listen for the 'incentivized_result_incomplete' adState or the 'incentivized_result_complete' adState to determine when to give a reward.

                System.GC.Collect();
            }

            if (adState.Equals("fetch_failed"))
            {
                if (HtrDebug.Inst.log) Debug.LogError("HZIncentivizedAd adState = fetch_failed");
            }

            // AdActive is cleared before the reward runs, then the next rewarded ad is fetched if
            // none is loaded.
            if (adState.Equals("incentivized_result_complete"))
            {
                Debug.Log("HZIncentivizedAd adState = incentivized_result_complete");

                Debug.Log("OnRewardAdComplete: " + (OnRewardAdComplete != null));
                AudioController.SetGlobalVolume(1f);
                AdActive = false;

                if (OnRewardAdComplete != null)
                {
                    OnRewardAdComplete.Invoke();
                }

                if (!HZIncentivizedAd.IsAvailable())
                {
                    // If the user completed the video, you likely will want to fetch another.
                    HZIncentivizedAd.Fetch();
                }
            }

            // A view that was not completed grants nothing: OnRewardAdComplete is not invoked, and
            // only AdActive, volume and pause are restored.
            if (adState.Equals("incentivized_result_incomplete"))
            {
                AdActive = false;
                AudioController.SetGlobalVolume(1f);

                if (!UI_Continue.Inst.readyToContinue)
                {
                    HtrGame.Paused = false;
                }
                if (!HZIncentivizedAd.IsAvailable())
                {
                    // If the user did not complete the video, fetch a new one if needed.
                    HZIncentivizedAd.Fetch();
                }
            }
        };
        HZIncentivizedAd.SetDisplayListener(incentivizedListener);
    }

    /// <summary>
    /// Opens the SDK's mediation test suite.
    /// </summary>
    public void ShowTestSuite()
	{
        HeyzapAds.ShowMediationTestSuite();
    }
}
