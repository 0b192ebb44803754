/*
 * These tests drive the store, ads, boosts, free cars and challenges through the scene's command
 * strings, all starting from seed 6 set in the constructor. Purchases are completed directly
 * through UnityPurchasing, and ad availability is switched through HeyzapAds. Returning marks the
 * tutorial done and reloads; RaceToResults lets the autopilot finish a round and claims any
 * level-up crate. PendingBoxes counts the comma-separated ids stored in S_PendingBoxList. Dispose
 * restores the statics that these tests change, then disposes the scene.
 */
using System;
using System.Linq;
using Heyzap;
using UnityEngine;
using UnityEngine.Purchasing;
using Xunit;

/// <summary>Store, ads, boosts, free cars and challenges, driven through the example's scene.</summary>
public class StoreTests : GameScene, IDisposable
{
    public StoreTests()
    {
        UnityEngine.Random.InitState(6);
    }

    void IDisposable.Dispose()
    {
        // Game and stand-in statics outlive the scene: put back what these tests change.
        HeyzapAds.Available = true;
        // Resets the static property by reflection, with a null target because it is static.
        typeof(UI_DoubleXP).GetProperty("LastXpWatchTime").SetValue(null, DateTime.MinValue);
        UI_DoubleXP.ExtraTime = 0;
        HtrGame.Paused = false;
        // The explicit implementation cannot be called by name, so this call resolves to the base
        // class's Dispose.
        Dispose();
    }

    /// <summary>A player past the tutorial: the game reloads its scene with the tutorial done.</summary>
    static void Returning()
    {
        TutorialManager.CompleteTutorial();
        Do("call HtrGame.Reset", "wait 0.1");
    }

    /// <summary>A round played by the autopilot to its results, with the level-up box claimed.</summary>
    static string RaceToResults(params string[] start)
    {
        // With no start commands, the round starts from the main menu.
        Do(start.Length > 0 ? start : new[] { "call UI_MainMenu.TransitionToGame" });
        Do("set HtrDebug.autoPlay true", "wait 60");
        // A level-up opens the Unlock screen; opening and claiming the crate lets the results go
        // on.
        if (PanelManager.Instance.IsScreenEnabled(PanelID.Unlock))
            Do("call UI_Unlock.OpenCrate", "wait 3", "call UI_Unlock.ClaimReward", "wait 8");
        return Do("show");
    }

    /// <summary>
    /// An empty or missing list counts 0; "a,b," counts 2, since empty entries are dropped.
    /// </summary>
    static int PendingBoxes => PlayerPrefs.GetString("S_PendingBoxList", "").Split(',', StringSplitOptions.RemoveEmptyEntries).Length;

    [Fact]
    public void StoreShowsPricesAndAnUnpaidPurchaseFails()
    {
        // Marking the starter pack as shown keeps its popup from opening when the store is
        // entered.
        HtrStore.S_FppShown = true;
        var store = Do("call PanelManager.SwitchToScreen MainMenu Store", "show");
        Assert.Contains("DoubleXpPrice: Unavailable", store);
        Assert.Contains("BoxPrice3: Unavailable", store);

        // A purchase that is never completed shows the failure popup and awards nothing.
        var failed = Do("call NoAdsButton:Button.Click", "wait 0.1", "show");
        Assert.Contains("popup Title: Purchase Failed", failed);
        Assert.Equal(0, PendingBoxes);
        Assert.False(HtrStore.S_NoAdsBought);

        // The first click closes the failure popup, and the second opens the starter pack offer,
        // whose purchase fails the same way.
        Assert.Contains("popup Title: Starter Pack", Do("call PositiveButton:Button.Click", "call FppButton:Button.Click", "show"));
        Assert.Contains("popup Title: Purchase Failed", Do("call PositiveButton:Button.Click", "wait 0.1", "show"));
    }

    [Fact]
    public void EachPaidProductAwardsItsGoods()
    {
        Do("call PanelManager.SwitchToScreen MainMenu Store");
        // Completing the purchase directly must set the bought flag, disable the button and drop
        // the price line.
        UnityPurchasing.TestCompletePurchase("double_xp");
        Assert.True(HtrStore.S_ScoreMultiplierBought);
        Assert.False(UI_Store.Inst.doubleXPButton.interactable);
        Assert.DoesNotContain("DoubleXpPrice", Do("wait 0.1", "show"));

        UnityPurchasing.TestCompletePurchase("no_ads");
        Assert.True(HtrStore.S_NoAdsBought);
        Assert.False(MonoSingleton<AdHandler>.Inst.CheckShowInterstitial(true));

        UnityPurchasing.TestCompletePurchase("box_5");
        Assert.Equal(4, PendingBoxes);
        Assert.True(PanelManager.Instance.IsScreenEnabled(PanelID.Unlock));

        // The list is cleared so the starter pack's count starts from zero: it adds 3, and closing
        // the thank-you popup leaves 2.
        PlayerPrefs.DeleteKey("S_PendingBoxList");
        UnityPurchasing.TestCompletePurchase("starter_pack");
        Assert.True(HtrStore.S_FppBought);
        Assert.True(HtrInventory.CarLookup["C01"].S_Unlocked);
        Assert.True(HtrInventory.ItemLookup["P05"].S_Unlocked && HtrInventory.ItemLookup["T02"].S_Unlocked);
        Assert.Equal(3, PendingBoxes);
        Assert.False(UI_Store.Inst.fppButton.interactable);
        Assert.Contains("popup Title: Thank You!", Do("show"));
        Do("call PopupWindowUI.PositiveButton");
        Assert.Equal(2, PendingBoxes);
    }

    [Fact]
    public void StarterPackCountdownRunsOutAndResurfacesAtLevel12()
    {
        HtrStore.S_FppShown = true;
        Do("call PanelManager.SwitchToScreen MainMenu Store");
        HtrGame.Paused = true;
        var shown = Do("wait 0.1", "show");
        // A 48-hour countdown read just after it starts shows 47:59 and some seconds.
        Assert.Matches(@"FppTimer: 47:59:\d\d", shown);

        // A start 49 hours back puts the offer past its 48 hours, so the timer is hidden.
        HtrStore.S_FppTimerStart = DateTime.Now.AddHours(-49);
        Assert.DoesNotContain("FppTimer", Do("wait 0.1", "show"));

        // Leaving the store at level 12 resurfaces the offer and restarts its timer at the current
        // time.
        HtrGame.S_Level = 12;
        Do("call PanelManager.SwitchToScreen Store MainMenu");
        Assert.True(HtrStore.S_FppResurfaced);
        Assert.True((DateTime.Now - HtrStore.S_FppTimerStart).TotalMinutes < 1);
    }

    [Fact]
    public void AnInterstitialFollowsARoundAndTheNextRoundStarts()
    {
        Returning();
        RaceToResults();
        int before = HZInterstitialAd.ShownCount;
        var next = Do("call UI_EOR.RestartGame", "wait 1", "show");
        // Restarting from the results shows exactly one interstitial and then starts the next
        // round.
        Assert.Equal(before + 1, HZInterstitialAd.ShownCount);
        Assert.Contains("state: Game", next);
        Assert.False(AdHandler.AdActive);
    }

    [Fact]
    public void InterstitialsWaitForBothIntervalsAndStopWithNoAds()
    {
        var ads = MonoSingleton<AdHandler>.Inst;
        bool finished = false;
        // With both times unset, the multiplayer check shows an ad and runs the callback.
        Assert.True(ads.CheckShowInterstitial(true, () => finished = true));
        Assert.True(finished);
        // Right after that show, the single-player check is still inside its interval.
        Assert.False(ads.CheckShowInterstitial(false));

        AdHandler.S_LastSinglePlayerInterstitial = DateTime.Now.AddSeconds(-RemoteSync.SinglePlayerInterstitialInterval - 1);
        Assert.True(ads.CheckShowInterstitial(false));
        // Single-player time is moved past its interval again, but the multiplayer check still
        // fails, so both intervals are checked before an ad is shown.
        AdHandler.S_LastSinglePlayerInterstitial = DateTime.Now.AddSeconds(-RemoteSync.SinglePlayerInterstitialInterval - 1);
        Assert.False(ads.CheckShowInterstitial(true));

        AdHandler.S_LastSinglePlayerInterstitial = AdHandler.S_LastMultiPlayerInterstitial = DateTime.MinValue;
        // Accepting the free car offer stops interstitials even with both times cleared.
        ads.AcceptFreeCarOffer();
        Assert.False(ads.CheckShowInterstitial(true));

        AdHandler.S_LastSinglePlayerInterstitial = AdHandler.S_LastMultiPlayerInterstitial = DateTime.MinValue;
        HeyzapAds.Available = false;
        finished = false;
        // With no ad available the check returns false but still runs the callback, so the caller
        // is not left waiting.
        Assert.False(ads.CheckShowInterstitial(true, () => finished = true));
        Assert.True(finished);
    }

    [Fact]
    public void RewardedAdsPauseAndMuteWhileShownOrSayNoneIsAvailable()
    {
        var during = new System.Collections.Generic.List<string>();
        // Records the pause flag and the global volume at each ad show.
        HeyzapAds.SetNetworkCallbackListener((network, state) =>
        {
            if (state == "show") during.Add(HtrGame.Paused + " " + AudioController.GlobalVolume);
        });
        bool rewarded = false;
        MonoSingleton<AdHandler>.Inst.ShowIncentivizedAd(() => rewarded = true);
        Do("call UI_MainMenu.XpBoost", "call PopupWindowUI.PositiveButton");
        Do("call UI_FreeCarsNotifier.SetFreeCarsScreenEnabled true", "call UI_FreeCars.ButtonPressed 0");
        Assert.True(rewarded);
        // Three rewarded ads were shown, and each ran paused at volume 0.01; afterwards pause and
        // volume are restored.
        Assert.Equal(new[] { "True 0.01", "True 0.01", "True 0.01" }, during);
        Assert.False(HtrGame.Paused);
        Assert.Equal(1f, AudioController.GlobalVolume);

        HeyzapAds.Available = false;
        // With ads unavailable, both the free car button and the hourly box show the unavailable
        // message.
        Assert.Contains("popup Message: Ad not currently available", Do("call UI_FreeCars.ButtonPressed 0", "show"));
        Assert.Contains("popup Message: Ad not currently available", Do("call PopupWindowUI.PositiveButton", "call UI_MainMenu.HourLootBox", "call PopupWindowUI.PositiveButton", "show"));
        var menu = Do("call PopupWindowUI.PositiveButton", "call PanelManager.SwitchToScreen MainMenu Store", "call PanelManager.SwitchToScreen Store MainMenu", "show");
        // After a store round trip the menu no longer shows the XP boost button.
        Assert.DoesNotContain("XpBoostButton", menu);
        Assert.False(HtrGame.Paused);

        // An offer accepted with no ad loaded says so, and closing the message ends its pause.
        Assert.Contains("popup Message: Ad not currently available", Do("call UI_DoubleXP.AdWatchOfferTimeBoost", "call PopupWindowUI.PositiveButton", "show"));
        // The pause taken for the offer lasts until its message is closed.
        Assert.True(HtrGame.Paused);
        Do("call PopupWindowUI.PositiveButton");
        Assert.False(HtrGame.Paused);
        Assert.False(AdHandler.AdActive);
        Assert.Equal(1f, AudioController.GlobalVolume);
    }

    [Fact]
    public void TheTimeBoostRestartsTheRoundWithExtraTime()
    {
        Returning();
        var offer = Do("call UI_MainMenu.TransitionToGame", "wait 1", "show");
        Assert.Contains("TimeBoostOffer", offer);
        // A returning player's round opens with a time boost offer on the 30-second limit;
        // accepting it restarts the round at 40.
        Assert.Contains("TimeLimit: 30", offer);
        var boosted = Do("call UI_DoubleXP.AdWatchOfferTimeBoost", "call PopupWindowUI.PositiveButton", "wait 1", "show");
        Assert.Contains("TimeLimit: 40", boosted);
        Assert.Contains("Status: Time Extension", boosted);
        Assert.Contains("state: Game", boosted);
        // The dump's second line must not mention the double-XP offer.
        Assert.DoesNotContain("DoubleXP", boosted.Split('\n')[1]);
    }

    [Fact]
    public void TheXpBoostShowsItsTimerAndMultipliesTheRoundsXp()
    {
        Returning();
        var offer = Do("call UI_MainMenu.BonusXp", "call PositiveButton:Button.Click", "show");
        Assert.Contains("popup Title: Gain XP", offer);
        // The boost timer shows 9:5x after one second, and the XP multiplier is 1.5.
        Assert.Matches(@"XpBoostTimer: 9:5\d", Do("call PopupWindowUI.PositiveButton", "wait 1", "show"));
        Assert.Equal(1.5f, UI_DoubleXP.XpMultiplier);
        Assert.Contains("XpMultiplier: 1.5", RaceToResults());

        // Once a box has been opened the player's gain is not capped, and it takes the boost once,
        // as the car's does.
        HtrGatcha.S_BoxesUnlocked = 5;
        int xp = HtrGame.S_Xp, carXp = HtrInventory.S_SelectedCar.S_Xp;
        Do("call UI_EOR.RestartGame", "wait 1");
        // Polls for the results screen for at most 600 steps of 0.1 seconds, 60 seconds in all.
        for (int i = 0; i < 600 && !PanelManager.Instance.IsScreenEnabled(PanelID.EOR); i++)
            Do("wait 0.1");
        Assert.True(HtrInventory.S_SelectedCar.S_Xp > carXp);
        // The player's gain must equal the car's, so the 1.5 boost is applied once to each.
        Assert.Equal(HtrInventory.S_SelectedCar.S_Xp - carXp, HtrGame.S_Xp - xp);

        // The results' double-XP offer accepted with no ad loaded: the results go on to their end.
        HeyzapAds.Available = false;
        Do("call UI_EOR.AdWatchOffer", "call PopupWindowUI.PositiveButton", "call PopupWindowUI.PositiveButton");
        // Polls for at most 60 steps, opening and claiming any crate that blocks the results from
        // finishing.
        for (int i = 0; i < 60 && !UI_EOR.Finished; i++)
            Do(PanelManager.Instance.IsScreenEnabled(PanelID.Unlock) ? new[] { "call UI_Unlock.OpenCrate", "wait 3", "call UI_Unlock.ClaimReward", "wait 2" } : new[] { "wait 0.5" });
        Assert.True(UI_EOR.Finished);
        Assert.False(HtrGame.Paused);
    }

    [Fact]
    public void WatchedAdsUnlockFreeCarsInTurn()
    {
        var start = Do("call UI_FreeCarsNotifier.SetFreeCarsScreenEnabled true", "show");
        Assert.Contains("FreeCar_C04: Available", start);
        Assert.Contains("FreeCar_C05: Locked", start);
        // Only the first free car can be pressed at the start; the second answers Not Available.
        Assert.Contains("popup Title: Not Available!", Do("call UI_FreeCars.ButtonPressed 1", "show"));

        // Three watched ads unlock C04, and the second car's progress of 0.50 is 3 of its 6.
        var unlocked = Do("call PopupWindowUI.PositiveButton", "call UI_FreeCars.ButtonPressed 0", "call UI_FreeCars.ButtonPressed 0", "call UI_FreeCars.ButtonPressed 0", "show");
        Assert.Contains("popup Message: You have unlocked the Rally!", unlocked);
        Assert.Contains("AdsWatched: 3", unlocked);
        Assert.Contains("FreeCar_C04: Owned", unlocked);
        Assert.Contains("FreeCar_C05: Available", unlocked);
        Assert.Contains("FreeCarProgress_C05: 0.50", unlocked);
        Assert.True(HtrInventory.CarLookup["C04"].S_Unlocked);
        Assert.False(HtrInventory.CarLookup["C05"].S_Unlocked);
        Assert.Contains("This car is already unlocked!", Do("call PopupWindowUI.PositiveButton", "call UI_FreeCars.ButtonPressed 0", "show"));

        // The count is the total of ads watched: the second car needs 6 in all, 3 more.
        Do("call PopupWindowUI.PositiveButton", "call UI_FreeCars.ButtonPressed 1", "call UI_FreeCars.ButtonPressed 1", "wait 0.1");
        Assert.False(HtrInventory.CarLookup["C05"].S_Unlocked);
        Assert.Contains("FreeCar_C05: Owned", Do("call UI_FreeCars.ButtonPressed 1", "show"));
        Assert.Contains("You have unlocked the Super!", Do("show"));
    }

    [Fact]
    public void AWonChallengeUnlocksItsCarAndALostOneShowsFailed()
    {
        Returning();
        var list = Do("call UI_ChallengeMode.TrasitionToChallengeMode", "show");
        Assert.Contains("Challenge_C02: Unlocked", list);
        Assert.Contains("Challenge_C03: Locked", list);

        // Challenge 0 runs with a 45-second limit; the autopilot wins it and unlocks C02.
        var race = Do("call UI_ChallengeMode.ButtonPressed 0", "wait 2", "show");
        Assert.Contains("TimeLimit: 45", race);
        Do("set HtrDebug.autoPlay true", "wait 60");
        var won = Do("show");
        Assert.Contains("popup Message: You have unlocked the Roadster!", won);
        Assert.True(HtrInventory.CarLookup["C02"].S_Unlocked);
        Assert.Contains("ChallengeComplete", Do("call PopupWindowUI.PositiveButton", "wait 1", "show"));

        // After the reset the autopilot is turned off, so the next challenge runs 60 seconds
        // untouched and is lost, leaving C03 locked.
        Do("call HtrGame.Reset", "wait 0.1", "set HtrDebug.autoPlay false");
        var list2 = Do("call UI_ChallengeMode.TrasitionToChallengeMode", "show");
        Assert.Contains("Challenge_C02: Completed", list2);
        Assert.Contains("Challenge_C03: Unlocked", list2);
        var lost = Do("call UI_ChallengeMode.ButtonPressed 1", "wait 60", "show");
        Assert.Contains("ChallengeFailed", lost);
        Assert.False(HtrInventory.CarLookup["C03"].S_Unlocked);
    }
}
