/*
 * Each test drives the game scene through command strings passed to Do and then checks the text it
 * returns for state, panel and label lines, or reads game statics directly. PastTheTutorial stores
 * the tutorial flag before reloading the scene. BackToTheMenu presses Escape until that text shows
 * the main menu. Tests that change process-wide state, such as sign-in failure, the storage grant,
 * the culture or the remote settings file, put it back in finally blocks so later tests start from
 * the defaults. RemoteSettingsTests writes the remote settings file before calling Program.Start,
 * so the first load reads it.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

public class SettingsTests : GameScene
{
    /// <summary>
    /// Reads the mixer's MASTER parameter; the settings test expects -80 while muted and 0 once
    /// unmuted. The bool that GetFloat returns is ignored.
    /// </summary>
    static float Master()
    {
        float level;
        HtrGame.Inst.audioMixer.GetFloat("MASTER", out level);
        return level;
    }

    /// <summary>A returning player: the tutorial was completed on an earlier run.</summary>
    static void PastTheTutorial()
    {
        // The flag is stored before the reset so the reloaded scene reads it; the one-second wait
        // lets the reload finish.
        PlayerPrefs.SetInt("S_TutorialCompleted", 1);
        Do("call HtrGame.Reset", "wait 1");
    }

    /// <summary>Back at the end of the round resets to the menu, after an interstitial when one is due.</summary>
    static void BackToTheMenu()
    {
        Do("wait 3");
        // At most two Escape presses, and the loop stops as soon as the text shows the menu: one
        // press may be spent closing an interstitial that is due, and the other resets from the
        // round's end.
        for (int i = 0; i < 2 && !Do("show").Contains("state: MainMenu"); i++)
            Do("key Escape", "wait 2");
        var menu = Do("show");
        // Passing the whole dump as the message shows the actual state when the assertion fails.
        Assert.True(menu.Contains("state: MainMenu"), menu);
    }

    [Fact]
    public void SettingsMuteAndCycleTheLanguage()
    {
        // Each ToggleMute call flips both the button label and the mixer level, so the two calls
        // together must return the level to 0.
        Assert.Contains("MuteButton: Mute", Do("call PanelManager.SwitchToScreen MainMenu Settings", "wait 1", "show"));
        Assert.Contains("UnmuteButton: Unmute", Do("call UI_Settings.ToggleMute", "show"));
        Assert.Equal(-80f, Master());
        Assert.Contains("MuteButton: Mute", Do("call UI_Settings.ToggleMute", "show"));
        Assert.Equal(0f, Master());

        // One cycle from the default language lands on French. Starting a race afterwards checks
        // that the HUD status text is drawn in that language.
        Do("call UI_Settings.CycleLanguage", "key Escape", "wait 1");
        Assert.Equal(Language.French, Localisation.Inst.CurrentLanguage);
        Assert.Contains("Status: Prêt", Do("call UI_MainMenu.TransitionToGame", "wait 5", "show"));
    }

    [Fact]
    public void BackKeyClosesPopupStoreGarageChallengesAndPausesTheRace()
    {
        Do("call PanelManager.SwitchToScreen MainMenu Store", "wait 1", "key Escape", "wait 1");
        Assert.Contains("panels: MainMenu", Do("show"));
        // Escape must close the hourly loot box popup without playing a rewarded ad, so the shown
        // count stays 0.
        Assert.DoesNotContain("popup Title", Do("call UI_MainMenu.HourLootBox", "key Escape", "wait 1", "show"));
        Assert.Equal(0, Heyzap.HZIncentivizedAd.ShownCount);

        // The first Escape only closes the garage's stat popup and leaves the garage open; the
        // second Escape returns to the menu.
        Do("call UI_MainMenu.TransitionToGarage", "wait 2", "call UI_Garage.ShowSpeedStatPopup", "wait 1", "key Escape", "wait 1");
        var garage = Do("show");
        Assert.Contains("state: Garage", garage);
        Assert.DoesNotContain("popup Title", garage);
        Assert.Contains("state: MainMenu", Do("key Escape", "wait 2", "show"));

        // The challenges screen's back button carries AndroidBack.
        Assert.Contains("panels: Challenges", Do("call UI_ChallengeMode.TrasitionToChallengeMode", "wait 1", "show"));
        Assert.Contains("panels: MainMenu", Do("key Escape", "wait 1", "show"));

        // The first round's tutorial panel holds the back key off; after it, back pauses.
        var tutorial = Do("call UI_MainMenu.TransitionToGame", "wait 9", "key Escape", "wait 1", "show");
        // While the tutorial panel is up, Escape must not open the pause panel.
        Assert.Contains("panels: FTUE, HUD", tutorial);
        // A held touch and its release take the round past the tutorial panel, so the next Escape
        // pauses.
        Do("hold", "wait 2", "release", "wait 1");
        Assert.Contains("panels: HUD, Pause", Do("key Escape", "wait 1", "show"));
        // Leaves the paused race for the menu.
        Do("call UI_Pause.MainMenu", "wait 1");
    }

    [Fact]
    public void RoundEndPostsTheScoreAndBackResetsToTheMenu()
    {
        PastTheTutorial();
        // A road whose first turn, where the car crashes untouched, comes within the 16 s.
        Random.InitState(1);
        var end = Do("call UI_MainMenu.TransitionToGame", "wait 16", "show");
        Assert.True(end.Contains("state: Eor"), end);
        // The score posted to the high_score board must be this round's score.
        Assert.Equal(UI_HUD.Score, Social.GetReportedScores("high_score").Last());

        BackToTheMenu();
        Assert.True(Social.localUser.authenticated);
        Do("call UI_MainMenu.ShowLeaderboards");
    }

    [Fact]
    public void FailedSignInIsRememberedUntilTheLeaderboardButtonRetries()
    {
        try
        {
            // Clears any earlier sign-in and reported scores so that this test's sign-in is the
            // first.
            Social.Reset();
            Social.SignInFails = true;
            Do("call HtrGame.Reset", "wait 1");
            // A failed sign-in during load is remembered as 1 under GameCenterFailedAuth.
            Assert.Equal(1, PlayerPrefs.GetInt("GameCenterFailedAuth"));
            Social.SignInFails = false;
            // With the failure stored, this reload does not sign in even though sign-in would now
            // succeed. Scores posted meanwhile are not reported.
            Do("call HtrGame.Reset", "wait 1");
            Assert.False(Social.localUser.authenticated);
            Leaderboards.Inst.PostScore(100);
            Assert.Empty(Social.GetReportedScores("high_score"));

            // The leaderboard button retries sign-in; on success the stored failure key is
            // removed.
            Do("call UI_MainMenu.ShowLeaderboards");
            Assert.True(Social.localUser.authenticated);
            Assert.False(PlayerPrefs.HasKey("GameCenterFailedAuth"));
        }
        finally
        {
            // Resets the failure switch even when an assertion throws, so other tests can sign in.
            Social.SignInFails = false;
        }
    }

    [Fact]
    public void PermissionPopupShowsAfterTheFirstRoundWhenStorageIsNotGranted()
    {
        try
        {
            PastTheTutorial();
            // Fourteen seconds is enough for the first round to end.
            Do("call UI_MainMenu.TransitionToGame", "wait 14");
            Assert.True(HtrGame.PlayedOneRound);
            // Storage not granted on the device (the start saved the stand-in's grant).
            NoodlePermissionGranter.Granted = false;
            // Both the device grant and the saved grant are cleared, so returning to the menu
            // finds storage not granted.
            PlayerPrefs.DeleteKey("S_PremissionsGranted");
            BackToTheMenu();
            var shown = Do("show");
            Assert.True(shown.Contains("popup Title: Permission Required"), shown);
            // Accepting the permission popup sets the saved grant.
            Do("call PopupWindowUI.PositiveButton", "wait 1");
            Assert.True(HtrGame.S_PremissionsGranted);
        }
        finally
        {
            NoodlePermissionGranter.Granted = true;
        }
    }

    [Fact]
    public void TrailerModeDressesTheCarCyclesEnvironmentsAndOrbits()
    {
        // Seed 7 fixes the random choices of paint and environment.
        Random.InitState(7);
        // The trailer's paint codes are collected first, so the assertion can check that the car
        // wears one of them.
        var schemes = Object.FindObjectOfType<HtrTrailer>().colorSchemeCollection.schemes.Select(s => s.paintCode).ToList();
        // Thirty-six seconds is past the normal 30-second limit, so a round that is still running
        // shows that the trailer's longer limit applies.
        Do("set HtrDebug.trailerMode true", "set HtrDebug.disableFtue true", "set HtrDebug.autoPlay true", "call UI_MainMenu.TransitionToGame", "wait 36");
        // The round lasts trailerTime (60 s), past the 30 s time limit.
        Assert.Contains("state: Game ", Do("show"));
        Assert.Contains(HtrInventory.S_SelectedCar.GetSelectedItem(HtrInventory.SlotType.Paint).code, schemes);
        // An environment index other than 1 shows that the environments have cycled.
        Assert.NotEqual(1, HtrEnvironment.Inst.environmentIndex);
        // The camera orbits the car at trailerRotationSpeed (10 degrees a second).
        var pivot = HtrCamera.Inst.transform.parent;
        // The camera pivot's yaw is taken relative to the car's. Adding 360 before the modulo
        // keeps the value in 0–360, e.g. pivot 10 and car 20 gives (10-20+360)%360=350.
        float yaw = (pivot.eulerAngles.y - HtrGame.Player.transform.eulerAngles.y + 360f) % 360f;
        Do("wait 1");
        float later = (pivot.eulerAngles.y - HtrGame.Player.transform.eulerAngles.y + 360f) % 360f;
        // The difference is wrapped the same way: 355 then 5 gives (5-355+360)%360=10, inside 9–11
        // for 10 degrees over one second.
        Assert.InRange((later - yaw + 360f) % 360f, 9f, 11f);
    }

    [Fact]
    public void DebugSwitchesAutoPlayUnlocksAndDisables()
    {
        // All switches are set before the race starts so the round starts with them on.
        Do("set HtrDebug.unlockAllCars true", "set HtrDebug.unlockAllItems true", "set HtrDebug.disableFtue true",
           "set HtrDebug.disableHud true", "set HtrDebug.disablePfx true", "set HtrDebug.autoPlay true");
        // Every car and item in the lookups must report unlocked.
        Assert.All(HtrInventory.CarLookup.Values, c => Assert.True(c.S_Unlocked));
        Assert.All(HtrInventory.ItemLookup.Values, i => Assert.True(i.S_Unlocked));

        // autoPlay drifts through the turns with no touch; with the HUD off no countdown runs.
        var race = Do("call UI_MainMenu.TransitionToGame", "wait 10", "show");
        Assert.DoesNotContain("Status: Ready", race);
        // Either a positive score or a visible ticker shows the autopilot scoring without any
        // touch.
        Assert.True(UI_HUD.Score > 0 || race.Contains("ScoreTicker"));
        Assert.Contains("state: Game", race);
        // No debug message is queued, so the call's result text is False.
        Assert.Equal("False", Do("call HtrDebug.ShowNextDebugMsg"));
    }

    [Fact]
    public void AppShowsTheFpsLineAndTheLogList()
    {
        // The one-second wait lets the FPS line draw, and the leaderboard call writes a log line
        // that the list then shows.
        var show = Do("set App.showFPS true", "set App.logLogs true", "wait 1", "call UI_MainMenu.ShowLeaderboards", "show");
        Assert.Contains("gui: 60.00 FPS", show);
        Assert.Contains("gui: Log: Showing leaderboards - Authentication status: True", show);
    }

    [Fact]
    public void LowEndDeviceLowersTheResolutionOnceAndRegionTakesTheLocale()
    {
        // A 1080x1920 screen with the once-only flag cleared; CheckLowEnd scales both sides by
        // 0.7, 1080*0.7=756 and 1920*0.7=1344.
        Screen.SetResolution(1080, 1920, true);
        LowEndDevice.AndroidResLowered = false;
        Do("call LowEndDevice.CheckLowEnd", "wait 0.1");
        Assert.Equal(new[] { 756, 1344 }, new[] { Screen.width, Screen.height });
        // The flag is now set, so a second check leaves the restored 1080 width alone.
        Screen.SetResolution(1080, 1920, true);
        Do("call LowEndDevice.CheckLowEnd", "wait 0.1");
        Assert.Equal(1080, Screen.width);

        // The culture is saved here and restored in finally, since it is process-wide.
        var culture = System.Globalization.CultureInfo.CurrentCulture;
        try
        {
            // The region is chosen on each scene reset from the current culture: en-CA gives US.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("en-CA");
            Do("call HtrGame.Reset", "wait 1");
            Assert.Equal(Region.ERegion.US, Region.S_Region);
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("fr-FR");
            Do("call HtrGame.Reset", "wait 1");
            Assert.Equal(Region.ERegion.FR, Region.S_Region);
            Assert.Equal("https://feature.studio-fr.example", Region.instance.visitWebsiteString);
            // The last region has its links too.
            System.Globalization.CultureInfo.CurrentCulture = new System.Globalization.CultureInfo("es-PE");
            Do("call HtrGame.Reset", "wait 1");
            Assert.Equal("http://www.movie-site-latam.example/", Region.instance.visitWebsiteString);
            Assert.Equal("https://youtu.be/NhWg7AQLI_8", Region.instance.viewTrailerString);
        }
        finally
        {
            System.Globalization.CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void VoiceLinesKeepTheirCooldownAndHookupsReachOnlyLiveFields()
    {
        // A forced line's cooldown is its own: the interrupted line's does not end it early.
        var vo = VOHandler.Inst;
        // The first line has a 2-second cooldown. One second later a forced line with its own 2
        // seconds interrupts it. At 1.5 seconds after the forced line, past the first line's end,
        // playback must go on; at 2.5 seconds it must have stopped.
        vo.TriggerVO("VO_First", 2f);
        Do("wait 1");
        vo.TriggerVO("VO_Second", 2f, null, true);
        Do("wait 1.5");
        Assert.True(vo.Playing);
        Do("wait 1");
        Assert.False(vo.Playing);

        // A gesture hidden and shown again is back, and still takes its triggers.
        PanelManager.Instance.TurnOnScreenImmediately(PanelID.FTUE);
        // Reads the private gesture panel array by reflection; element 1 is the one driven through
        // GestureHold.
        var hold = ((GameObject[])typeof(HtrNuf).GetField("nufGesturePanels", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(HtrNuf.Inst))[1];
        hold.SetActive(true);
        AnimationField.HideUiElement(AnimationField.DataField.GestureHold);
        Assert.False(hold.activeSelf);
        // The animation is queued while the element is hidden; showing it again must play the
        // queued state.
        AnimationField.UpdateUiElement(AnimationField.DataField.GestureHold, "Pulse");
        AnimationField.ShowUiElement(AnimationField.DataField.GestureHold);
        Assert.True(hold.activeSelf);
        Assert.Contains("Pulse", hold.GetComponent<Animator>().PlayedStates);
        // Once destroyed, it is no longer shown.
        AnimationField.HideUiElement(AnimationField.DataField.GestureHold);
        // Unity's Destroy takes effect at the end of the frame, hence the short wait before
        // showing again.
        Object.Destroy(hold);
        Do("wait 0.1");
        AnimationField.ShowUiElement(AnimationField.DataField.GestureHold);
        Assert.False(hold.activeSelf);

        // Actions reach the live texts of an id, none of a destroyed one, and an id never
        // registered has none.
        var field = Object.FindObjectsOfType<TextField>().First(f => f.type == TextField.DataField.FullScore);
        Object.Destroy(field.gameObject);
        Do("wait 0.1");
        var reached = new System.Collections.Generic.List<UnityEngine.UI.Text>();
        TextField.SendAction(TextField.DataField.FullScore, reached.Add);
        Assert.NotEmpty(reached);
        // Unity's bool conversion of an object is false once it is destroyed, so each reached text
        // must be live.
        Assert.All(reached, text => Assert.True(text));
        // The first id with no entry in registeredFields; sending to it must complete without
        // throwing.
        var unregistered = System.Enum.GetValues(typeof(TextField.DataField)).Cast<TextField.DataField>().First(id => !TextField.registeredFields.ContainsKey(id));
        TextField.SendAction(unregistered, reached.Add);
    }

    [Fact]
    public void SceneComponentsDoTheirWork()
    {
        // The S key writes exactly one screenshot file into persistent data.
        Do("key S", "wait 0.1");
        Assert.Single(Directory.GetFiles(Application.persistentDataPath, "Screenshot_*.png"));
        Assert.Equal(25, EventSystem.current.pixelDragThreshold);
        // Logging the first interaction must record an analytics event named first_interaction.
        Do("call FirstInteractionLogger.LogFirstInteraction play");
        Assert.Contains(UnityEngine.Analytics.AnalyticsRecorder.Events, e => e.Name == "first_interaction");

        Do("call UI_MainMenu.TransitionToGame", "wait 6");
        var sun = Object.FindObjectOfType<MatchTransform>().transform;
        // The sun follows the camera's x position to 3 decimal places and its yaw to 1.
        Assert.Equal(HtrCamera.Inst.transform.position.x, sun.position.x, 3);
        Assert.Equal(HtrCamera.Inst.transform.eulerAngles.y, sun.eulerAngles.y, 1);
        // Props on the track report visible through their EventRelay; track and props take the tints.
        var props = Object.FindObjectsOfType<HtrProp>();
        Assert.NotEmpty(props);
        Assert.All(props, p => Assert.True(p.IsVisible));
        var tinted = Object.FindObjectsOfType<EnvironmentColorElement>().First(e => e.colorType == ColorTypes.Track);
        // Track elements take colour 0 of the current environment on the _ColorA property.
        Assert.Equal(HtrEnvironment.Inst.environments[HtrEnvironment.Inst.environmentIndex].colours[0], tinted.renderer.sharedMaterial.GetColor("_ColorA"));

        // The loading screen's spinner turns while the scene reloads.
        var spinner = ((Rotator)EngineHost.FindObjectsOfTypeAll(typeof(Rotator)).Single()).transform;
        Do("call HtrGame.Reset");
        // The angle is read right after the reset call, with no wait in between.
        Assert.Equal(357f, spinner.eulerAngles.z, 1);

        // Garage buttons come back from the pool; the camera locators give the garage its views.
        Do("wait 1", "call UI_MainMenu.TransitionToGarage", "wait 1", "call UI_Garage.RefreshShopItems", "wait 0.5");
        var buttons = Object.FindObjectsOfType<GarageItemButton>().ToList();
        Assert.NotEmpty(buttons);
        Do("call UI_Garage.RefreshShopItems", "wait 0.5");
        // Every button from the first refresh is among those after the second, so the buttons are
        // reused rather than recreated.
        Assert.Subset(buttons.ToHashSet(), Object.FindObjectsOfType<GarageItemButton>().ToHashSet());
        Assert.Equal(7, Object.FindObjectsOfType<CameraLocator>().Length);
    }
}

/// <summary>Starts the scene with a remote settings file present, as a device that has synced.</summary>
public class RemoteSettingsTests : TestEngine
{
    /// <summary>
    /// Writes the remote settings JSON that the program reads from persistent data when it starts
    /// and on a forced update.
    /// </summary>
    static void Write(string json)
    {
        File.WriteAllText(Path.Combine(Application.persistentDataPath, "remote_settings.json"), json);
    }

    [Fact]
    public void RemoteSettingsOverrideTheBaseValuesAndCsvDataWinsWhenAsked()
    {
        // Player_CSV separates its rows with '-': a header, then level 1 with XpToLevel 100 and
        // level 2 with 200.
        Write("{\"Base_Time_Limit\": 45, \"Rewarded_Ad_Xp_Time\": 20, \"CarUnlockLevels\": \"5,8\", " +
              "\"Player_CSV\": \"Level,XpToLevel,Rating,MaxScore,XpAwarded,ItemType,UnlockChance-1,100,L,50,500,Paint,0.06-2,200,K,500,750,Rims,0.05-\"}");
        // Clears earlier remote values so that Start loads this file.
        RemoteSettings.Reset();
        Program.RealTime = false;
        Program.Start();
        try
        {
            // Rewarded_Ad_Xp_Time shows as the XP boost duration, and CarUnlockLevels is parsed
            // into an int array.
            Assert.Contains("XpBoostDuration: 20", Program.Show());
            Assert.Equal(new[] { 5, 8 }, RemoteSync.CarUnlockLevels);
            Assert.Equal(100, HtrGame.CurrentXpToLevel);
            Assert.Contains("TimeLimit: 45", RunAll("call UI_MainMenu.TransitionToGame", "wait 1", "show"));

            // With useCsvData on, the local CSV's XpToLevel of 300 replaces the remote 100 after a
            // forced update.
            HtrDebug.Inst.useCsvData = true;
            HtrDebug.Inst.playerCsv = new TextAsset("Level,XpToLevel,Rating,MaxScore,XpAwarded,ItemType,UnlockChance\n1,300,L,50,500,Paint,0.06\n");
            RemoteSettings.ForceUpdate();
            Assert.Equal(300, HtrGame.CurrentXpToLevel);
        }
        finally
        {
            // Back to the built-in values for the tests that follow.
            HtrDebug.Inst.useCsvData = false;
            // An empty object with a forced update puts back the built-in values.
            Write("{}");
            RemoteSettings.ForceUpdate();
        }
    }

    /// <summary>
    /// Runs each command through Program.Run and keeps only the last command's output, so the last
    /// command should be show. With no commands it returns an empty string.
    /// </summary>
    static string RunAll(params string[] commands)
    {
        string output = "";
        foreach (var c in commands)
            output = Program.Run(c);
        return output;
    }
}
