/*
 * Holds game tuning values in static properties that other code reads directly. Awake subscribes
 * HandleRemoteUpdate to RemoteSettings.Updated and, while Synced is false, loads hardcoded
 * defaults. HandleRemoteUpdate reads each value through ABTestingWrapper with the same defaults as
 * fallbacks. It then parses the car unlock levels, reloads the player data table, refreshes
 * dependent UI and the level, and finally sets Synced. Because the values and Synced are static,
 * they outlive the component, and an instance created after a sync keeps the remote values.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RemoteSync : MonoSingleton<RemoteSync>
{
    #region PROPERTIES

    public static float BaseSpeed { get; private set; }
    public static float BaseTimeLimit { get; private set; }
    public static float BaseTurnTriggerSize { get; private set; }
    public static float CarChanceRegular { get; private set; }
    public static float CarChancePaid { get; private set; }
    public static float FppDuration { get; private set; }
    public static float SinglePlayerInterstitialInterval { get; private set; }
    public static float MultiplayerInterstitialInterval { get; private set; }
    public static string PlayerData { get; private set; }
    public static float RewardedAdExtraTime { get; private set; }
    public static float RewardedAdXpMulti { get; private set; }
    public static float RewardedAdXpTime { get; private set; }

    public static int MultiPlayerOnboardingLevel { get; private set; }
    public static int RateMeLevel { get; private set; }
    public static int FppLevel { get; private set; }
    public static int FppResurfaceLevel { get; private set; }
    
    /// <summary>
    /// Levels at which cars unlock, parsed from a comma-separated remote string; the default is 10,
    /// 15 and 20.
    /// </summary>
    public static List<int> CarUnlockLevels { get; private set; }
    
    public static bool LocalChallenge { get; private set; }

    public static float SuperCarChallengeXpMultiplier { get; private set; }

    /// <summary>
    /// Set to true only at the end of a HandleRemoteUpdate run that did not throw; Awake checks it
    /// so it does not overwrite remote values.
    /// </summary>
    public static bool Synced { get; private set; }
    #endregion PROPERTIES
    
    #region IMPLEMENTATION

    private void Awake()
    {
        // Subscribed before the defaults are loaded, so an update that fires later replaces them;
        // the handler runs on every Updated event.
        RemoteSettings.Updated += HandleRemoteUpdate;

        if (!Synced)
        {
            BaseSpeed = 55f;
            BaseTimeLimit = 30f;
            BaseTurnTriggerSize = 5f;
            CarChanceRegular = 0.15f;
            CarChancePaid = 0.25f;
            FppDuration = 48f;
            SinglePlayerInterstitialInterval = 90f;
            MultiplayerInterstitialInterval = 90f;
            // Player table as CSV with rows joined by '-' instead of line breaks: a header row,
            // then one row per level, e.g. Level 1, XpToLevel 500, Rating L. It matches the
            // fallback in HandleRemoteUpdate, so a sync without Player_CSV yields the same table.
            PlayerData = "Level,XpToLevel,Rating,MaxScore,XpAwarded,ItemType,UnlockChance-1,500,L,50,500,Paint,0.06-2,1500,K,500,750,Rims,0.05-3,2000,J,1500,1000,Decal,0.05-4,2500,I,3000,1500,Trail,0.06-5,3250,H,4000,1750,Front,0.21-6,3500,G,5000,2000,Middle,0.21-7,4000,F,7500,2500,Back,0.21-8,4000,E,10000,3250,,-9,4500,D,15000,4250,,-10,4500,C,20000,4750,,-11,5000,B,25000,5500,,-12,5500,A,30000,6500,,-13,6000,S,35000,7500,,-14,6500,SS,40000,8750,,-15,7000,,45000,9500,,-16,8000,,50000,10250,,-17,9000,,75000,12000,,-18,10000,,1000000,14000,,-19,11000,,1500000,16000,,-20,12000,,2500000,20000,,-21,14000,,9999999,25000,,-22,16000,,,,,-23,18000,,,,,-24,20000,,,,,-25,25000,,,,,-26,30000,,,,,-27,35000,,,,,-28,40000,,,,,-29,45000,,,,,-30,50000,,,,,-";
            RewardedAdExtraTime = 10f;
            RewardedAdXpMulti = 1.5f;
            RewardedAdXpTime = 10f;
            MultiPlayerOnboardingLevel = 7;
            RateMeLevel = 5;
            FppLevel = 6;
            FppResurfaceLevel = 12;
            CarUnlockLevels = new List<int>(new[] {10, 15, 20});
            LocalChallenge = false;
            SuperCarChallengeXpMultiplier = 0.5f;
        }
        
        // force handle any of these things that might be cached on the UI element
        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(
            TextField.DataField.BoostXPDuration, RewardedAdXpTime.ToString()); 

        // Stand-alone scene debug test no backend
        if (!HtrDebug.Inst.useCsvData) HtrGame.ReadPlayerData(PlayerData);
        else HtrGame.ReadPlayerData(
            HtrDebug.Inst.playerCsv.text.Replace("\r\n", "-").Replace("\n", "-"));
    }

    private void HandleRemoteUpdate()
    {
        // Each fallback repeats the matching Awake default, so a key missing from the remote
        // settings puts that setting back to its hardcoded value.
        BaseSpeed = ABTestingWrapper.GetFloat("Base_Speed", 55f);
        BaseTimeLimit = ABTestingWrapper.GetFloat("Base_Time_Limit", 30f);
        BaseTurnTriggerSize = ABTestingWrapper.GetFloat("Base_Turn_Trigger_Size", 5f);
        CarChanceRegular = ABTestingWrapper.GetFloat("Car_Chance_Regular", 0.15f);
        CarChancePaid = ABTestingWrapper.GetFloat("Car_Chance_Paid", 0.25f);
        FppDuration = ABTestingWrapper.GetFloat("FPP_Duration", 48f);
        SinglePlayerInterstitialInterval = ABTestingWrapper.GetFloat("Single_Player_Interstitial_Interval", 90f);
        MultiplayerInterstitialInterval = ABTestingWrapper.GetFloat("Multiplayer_Interstitial_Interval", 90f);
        // Uses the same '-'-separated layout, because the same HtrGame.ReadPlayerData call
        // consumes it below.
        PlayerData = ABTestingWrapper.GetString("Player_CSV",
            "Level,XpToLevel,Rating,MaxScore,XpAwarded,ItemType,UnlockChance-1,500,L,50,500,Paint,0.06-2,1500,K,500,750,Rims,0.05-3,2000,J,1500,1000,Decal,0.05-4,2500,I,3000,1500,Trail,0.06-5,3250,H,4000,1750,Front,0.21-6,3500,G,5000,2000,Middle,0.21-7,4000,F,7500,2500,Back,0.21-8,4000,E,10000,3250,,-9,4500,D,15000,4250,,-10,4500,C,20000,4750,,-11,5000,B,25000,5500,,-12,5500,A,30000,6500,,-13,6000,S,35000,7500,,-14,6500,SS,40000,8750,,-15,7000,,45000,9500,,-16,8000,,50000,10250,,-17,9000,,75000,12000,,-18,10000,,1000000,14000,,-19,11000,,1500000,16000,,-20,12000,,2500000,20000,,-21,14000,,9999999,25000,,-22,16000,,,,,-23,18000,,,,,-24,20000,,,,,-25,25000,,,,,-26,30000,,,,,-27,35000,,,,,-28,40000,,,,,-29,45000,,,,,-30,50000,,,,,-");
        RewardedAdExtraTime = ABTestingWrapper.GetFloat("Rewarded_Ad_Extra_Time", 10f);
        RewardedAdXpMulti = ABTestingWrapper.GetFloat("Rewarded_Ad_Xp_Multi", 1.5f);
        RewardedAdXpTime = ABTestingWrapper.GetFloat("Rewarded_Ad_Xp_Time", 10f);
        MultiPlayerOnboardingLevel = ABTestingWrapper.GetInt("MultiOnboardLevel", 7);
        RateMeLevel = ABTestingWrapper.GetInt("RateMeLevel", 5);
        FppLevel = ABTestingWrapper.GetInt("FppLevel", 6);
        FppResurfaceLevel = ABTestingWrapper.GetInt("FppResurfaceLevel", 12);
        // Any remote int other than exactly 1 reads as false.
        LocalChallenge = ABTestingWrapper.GetInt("LocalChallenge", 0) == 1;
        SuperCarChallengeXpMultiplier = ABTestingWrapper.GetFloat("SuperCarChallengeXpMultiplier", 0.5f);
        
        // debug
        Debug.Log("RemoteSettingsUpdated");

        //unlock cars
        var unlockLevelStrings = ABTestingWrapper.GetString("CarUnlockLevels", "10,15,20").Trim().Split(',');

        // A fresh list replaces the old one, so repeated updates do not append duplicates.
        CarUnlockLevels = new List<int>();

        for (var i = 0; i < unlockLevelStrings.Length; i++)
        {
            // Int32.Parse accepts surrounding spaces, so "10, 15, 20" works. An empty entry, as in
            // "10,,20", or a non-number throws, which ends the handler before Synced is set.
            CarUnlockLevels.Add(Int32.Parse(unlockLevelStrings[i]));
        }

        // Reloaded after PlayerData is replaced; the debug path feeds a text asset with its line
        // breaks turned into '-', the same row separator the defaults use.
        if (!HtrDebug.Inst.useCsvData) HtrGame.ReadPlayerData(PlayerData);
        else HtrGame.ReadPlayerData(HtrDebug.Inst.playerCsv.text.Replace("\r\n", "-").Replace("\n", "-")); // Stand-alone scene debug test no backend
        

        // force handle any of these things that might be cached on the UI element
        UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(
            TextField.DataField.BoostXPDuration, RewardedAdXpTime.ToString());
        // Run after the new values are stored, so whatever these read sees the synced numbers.
        UI_MainMenu.Inst.UpdateXpSlider();
        UI_HUD.Inst.ResetTimer();
        
        // Update determined level params
        HtrLevel.Inst.Reset(false, 0, false);

        // Set last, so Awake in a later instance skips the defaults only after a complete update.
        Synced = true; // disable hardcoded defaults here
    }

    #endregion IMPLEMENTATION
}
