using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>
/// Rounds played from the start command's scene with typed input: the tutorial round, drifts,
/// time-out, end of round, pause. The HUD's popups have a cooldown on the wall clock, so a test
/// sleeps past the previous popup's cooldown where a popup must not fall inside it.
/// </summary>
public class RoundTests : GameScene
{
    /// <summary>Runs frames until the screen shows the text.</summary>
    static string WaitFor(string text, float step = 0.05f, float limit = 60f)
    {
        for (float t = 0; t < limit; t += step)
        {
            var screen = Do("wait " + step.ToString(CultureInfo.InvariantCulture), "show");
            if (screen.Contains(text))
                return screen;
        }
        throw new Exception("never shown: " + text + "\n" + Do("show"));
    }

    /// <summary>A player who has been through the tutorial, back on a fresh start of the scene.</summary>
    static void ReturningPlayer(int seed)
    {
        TutorialManager.CompleteTutorial();
        Do("call HtrGame.Reset", "wait 0.1");
        UnityEngine.Random.InitState(seed);
    }

    /// <summary>
    /// Holds in the first turn's start zone: "Ready" shows 1.5 s before it. (Seed 2 lays a wide
    /// turn first, whose end zone comes 1.1 s later.)
    /// </summary>
    static void HoldIntoFirstTurn()
    {
        Do("call UI_MainMenu.TransitionToGame");
        WaitFor("Status: Ready");
        Do("wait 1.45", "hold");
    }

    [Fact]
    public void NewProfilePlaysTheTutorialRoundToItsEnd()
    {
        UnityEngine.Random.InitState(1);
        Do("call UI_MainMenu.TransitionToGame");
        for (int drift = 0; drift < 2; drift++)
        {
            Assert.Contains("state: Game (paused)", WaitFor("Tutorial: HOLD TO DRIFT"));
            Do("hold");
            WaitFor("Tutorial: RELEASE!");
            Do("release");
        }
        Assert.Contains("(paused)", WaitFor("Tutorial: TAP TO BOOST!"));
        Do("wait 0.5", "hold", "release", "wait 0.6", "hold", "release", "wait 0.45", "hold", "release");
        Assert.True(HtrNuf.S_NufCompleted);
        // Two drifts and the tap section's last tap each add to the combo.
        Assert.Equal(4, HtrGame.ComboLength);
        Assert.True(UI_HUD.Score > 0);

        // The perfect tap section's bonus runs till the jump after it lands, then stays flat.
        int beforeJump = UI_HUD.Score;
        Do("wait 2");
        var landing = UnityEngine.Object.FindObjectsOfType<ParticleSystem>().Single(p => p.name == "Pfx_JumpLanding(Clone)");
        Assert.Equal(1, landing.playCount);
        int landed = UI_HUD.Score;
        Assert.True(landed > beforeJump);
        Assert.Contains("ScoreTicker: +" + (landed - beforeJump), Do("wait 1", "show"));

        var eor = WaitFor("popup Message: Tap to continue", 0.5f);
        Assert.Contains("state: Eor", eor);
        Assert.Contains("panels: EOR", eor);
        // The back key answers the one-button popups as their button does, and the results finish.
        Do("key Escape");
        Assert.Contains("PlayerLevel: 2", WaitFor("panels: EOR, PlayerLevelUp", 0.5f));
        Assert.True(UI_EOR.S_XpNufCompleted);
        WaitFor("panels: EOR, Unlock", 0.5f);
        Do("call UI_Unlock.OpenCrate", "wait 3", "call UI_Unlock.ClaimReward");
        WaitFor("popup Title: Loot Box!", 0.5f);
        // Then the level-up tutorial prompt and the garage's, each answered by a tap.
        Do("key Escape");
        WaitFor("Tutorial: LEVEL UP YOUR PROFILE TO WIN LOOT BOXES", 0.5f);
        Do("hold", "release");
        WaitFor("Tutorial: ENTER THE GARAGE", 0.5f);
        Do("hold", "release", "wait 1");
        Assert.Contains("state: Garage", Do("call UI_EOR.TransitionToGarage", "wait 1", "show"));
    }

    [Fact]
    public void ATurnDriftedWellIsPerfectAndScores()
    {
        ReturningPlayer(2);
        HoldIntoFirstTurn();
        Do("wait 1.1");
        Thread.Sleep(1000);
        var screen = Do("release", "wait 0.2", "show");
        Assert.Contains("Status: PERFECT!", screen);
        Assert.Contains("ComboCount: 2", screen);
        Assert.True(UI_HUD.Score > 0);
    }

    [Fact]
    public void ADriftHeldTooLongCrashesAndEndsTheRoundWithXp()
    {
        ReturningPlayer(1);
        HoldIntoFirstTurn();
        Assert.Contains("Status: TOO LATE!", WaitFor("TOO LATE!"));
        Assert.True(HtrPlayer.Crashed);
        Do("release");
        Assert.Contains("panels: EOR", WaitFor("state: Eor", 0.1f));
        // Score 0 earns the table's first reward, 500; the player's gain is capped at one level
        // until a box has been opened.
        Assert.Equal(500, HtrGame.S_Xp);
        Assert.Equal(500, HtrInventory.S_SelectedCar.S_Xp);
    }

    [Fact]
    public void ARoundLeftToTimeOutIsAStageCompleteWithItsBonus()
    {
        // Seeded before the reset too, the whole road is seed 4's, whose last second has no drift.
        // Past the longest cooldown (a combo's 2 s), no earlier popup holds "Stage Complete!" back.
        UnityEngine.Random.InitState(4);
        ReturningPlayer(4);
        Do("set HtrDebug.autoPlay true", "call UI_MainMenu.TransitionToGame");
        WaitFor("Timer: 00.", 0.5f);
        Thread.Sleep(2100);
        WaitFor("Status: Stage Complete!");
        Assert.True(UI_HUD.won);
        int score = UI_HUD.Score;
        Assert.Contains("CompletionBonus: 20", WaitFor("CompletionBonus: 20"));
        var eor = WaitFor("panels: EOR", 0.1f);
        Assert.Contains("state: Eor", eor);
        Assert.Equal((int)(score * 1.5f), UI_HUD.Score);
    }

    [Fact]
    public void WithTheTutorialsOffAScoringNewProfileLeavesTheResults()
    {
        Do("set HtrDebug.disableFtue true", "set HtrDebug.autoPlay true", "call UI_MainMenu.TransitionToGame");
        WaitFor("popup Message: Tap to continue", 0.5f);
        Assert.True(UI_HUD.Score > 0);
        Do("call PopupWindowUI.PositiveButton");
        WaitFor("panels: EOR, Unlock", 0.5f);
        Do("call UI_Unlock.ProgressUnlock", "wait 2", "call UI_Unlock.ClaimReward");
        WaitFor("popup Title: Loot Box!", 0.5f);
        Do("call PopupWindowUI.PositiveButton", "wait 5");
        Assert.Contains("state: Garage", Do("call UI_EOR.TransitionToGarage", "wait 1", "show"));
    }

    [Fact]
    public void XpAndHighScoreOutliveARestartOfTheProgram()
    {
        ReturningPlayer(2);
        HoldIntoFirstTurn();
        Do("wait 1.1", "release");
        WaitFor("state: Eor", 0.5f);
        int high = HtrGame.S_HighScore, xp = HtrGame.S_Xp;
        Assert.True(high > 0 && xp > 0);

        string saves = Application.persistentDataPath;
        EngineHost.Reset();
        RestoreStatics();
        Application.SetPersistentDataPath(saves);
        Program.Start();
        var menu = Do("wait 1", "show");
        Assert.Contains("state: MainMenu", menu);
        Assert.Contains("HighScore: " + high.ToString("n0"), menu);
        Assert.Contains("PlayerLevel: " + HtrGame.S_Level, menu);
        Assert.Equal(xp, HtrGame.S_Xp);
        Assert.Contains("XpBar: " + HtrGame.LevelProgress.ToString("0.00", CultureInfo.InvariantCulture), menu);
    }

    [Fact]
    public void EscapePausesTheRaceAndUnPauseResumesIt()
    {
        ReturningPlayer(1);
        Do("call UI_MainMenu.TransitionToGame", "wait 2", "key Escape");
        float progress = HtrPlayer.TotalTrackProgress;
        var paused = Do("wait 2", "show");
        Assert.Contains("(paused)", paused);
        Assert.Contains("Pause", paused);
        Assert.Equal(progress, HtrPlayer.TotalTrackProgress);

        Do("call UI_Pause.UnPause", "wait 0.5");
        Assert.False(HtrGame.Paused);
        Assert.True(HtrPlayer.TotalTrackProgress > progress);

        // Leaving the app pauses the same way; the pause screen's main menu button reloads.
        EngineHost.ApplicationPause(true);
        Assert.True(HtrGame.Paused);
        Assert.Contains("state: MainMenu", Do("call UI_Pause.MainMenu", "wait 0.2", "show"));
    }

    // ---------------------------------------------------------------- the rules they rest on

    [Fact]
    public void XpRewardsFollowTheRatingTableAndLevelUpsCarryTheRest()
    {
        var game = HtrGame.Inst;
        int[][] table = { new[] { 0, 500 }, new[] { 49, 500 }, new[] { 50, 750 }, new[] { 1499, 1000 }, new[] { 9999999, 8750 } };
        foreach (var row in table)
        {
            UI_HUD.Score = row[0];
            Assert.Equal(row[1], game.GetXpReward());
        }

        // One level per call; what is left over stays.
        HtrGame.S_Xp = 2200;
        Assert.True(game.CheckLevelUp());
        Assert.Equal(2, HtrGame.S_Level);
        Assert.Equal(1700, HtrGame.S_Xp);
        Assert.True(game.CheckLevelUp());
        Assert.Equal(3, HtrGame.S_Level);
        Assert.Equal(200, HtrGame.S_Xp);
        Assert.False(game.CheckLevelUp());
        Assert.True(game.CheckLevelUp(true));
        Assert.Equal(4, HtrGame.S_Level);
        Assert.Equal(200, HtrGame.S_Xp);
    }

    [Fact]
    public void CombosClimbThroughTheHudListAndAFailedDriftResetsThem()
    {
        ReturningPlayer(2);
        Do("call UI_MainMenu.TransitionToGame");
        WaitFor("Status: Ready");
        Thread.Sleep(1000);
        var hud = UI_HUD.Inst;
        hud.AddToCombo();
        Assert.Contains("Status: PERFECT!", Do("show"));
        Assert.True(AudioController.IsPlaying("VO_Perfect"));
        hud.AddToCombo();
        Assert.Contains("Status: GREAT!", Do("show"));
        Assert.True(AudioController.IsPlaying("VO_GREAT"));
        hud.AddToCombo();
        hud.AddToCombo();
        Assert.True(AudioController.IsPlaying("VO_AWESOME"));
        Assert.Equal(5, HtrGame.MaxCombo);

        // Passing the start zone without holding, then drifting late: no crash, combo back to 1.
        Do("wait 1.85", "hold", "wait 0.8", "release", "wait 0.2");
        Assert.False(HtrPlayer.Crashed);
        Assert.Equal(1, HtrGame.ComboLength);
        Assert.Equal(5, HtrGame.MaxCombo);
    }

    [Fact]
    public void TheTimerHoldsWhilePausedWarnsAndEndsTheRoundAtZero()
    {
        var hud = UI_HUD.Inst;
        hud.StartTimer();
        HtrGame.Paused = true;
        Do("wait 2");
        Assert.Equal(30f, UI_HUD.TimeLeft);
        HtrGame.Paused = false;
        Do("wait 21");
        Assert.InRange(UI_HUD.TimeLeft, 8.9f, 9.1f);
        Assert.True(AudioController.IsPlaying("VO_Warning_30") && AudioController.IsPlaying("VO_Warning_10"));
        Do("wait 9.5");
        foreach (var vo in new[] { "VO_5", "VO_4", "VO_3", "VO_2", "VO_1", "VO_StageComplete" })
            Assert.True(AudioController.IsPlaying(vo), vo);
        Assert.Equal(HtrGame.State.Eor, HtrGame.CurrentState);
        Assert.True(UI_HUD.won);

        // The next round, started as the results' restart does, warns again.
        AudioController.Stop("VO_5");
        Do("wait 1.5");
        HtrNuf.S_NufCompleted = true;
        Do("set HtrDebug.autoPlay true");
        PanelManager.Instance.SwitchToScreen(PanelID.EOR, PanelID.HUD);
        HtrGame.Inst.RestartGame();
        hud.StartTimer();
        Do("wait 26");
        Assert.True(AudioController.IsPlaying("VO_5"));

        // A drift that scores nothing still stops its tick loop.
        hud.DriftStart();
        hud.DriftEnd();
        Assert.False(AudioController.IsPlaying("Score_Tick_Loop"));
    }

    [Fact]
    public void FollowEffectsBringEveryTrailBackToTheCar()
    {
        var effects = UnityEngine.Object.Instantiate(HtrGame.Inst.followEffectsPrefab).GetComponent<EffectArray>();
        var combo = effects.GetComponentsInChildren<TrailRenderer>(true).Single(t => t.name.StartsWith("Trail_Combo"));
        // The combo trail leaves with the bonus during a drift and comes back with the next bonus.
        effects.SetState(EffectArray.TrailEffectState.ComboDrifting);
        effects.SetState(EffectArray.TrailEffectState.Driving);
        Assert.Null(combo.transform.parent);
        effects.SetState(EffectArray.TrailEffectState.ComboDriving);
        Assert.Same(effects.transform, combo.transform.parent);
    }

    [Fact]
    public void ResetsLayANewRoadAndEnvironmentWithNothingLeftOver()
    {
        ReturningPlayer(1);
        Do("call UI_MainMenu.TransitionToGame", "wait 1");

        // Pieces passed just before the road is reset are not recycled from the new road.
        HtrLevel.Inst.TrackFinished();
        HtrLevel.Inst.TrackFinished();
        HtrGame.Inst.TransitionToMainMenu();
        Do("wait 0.1");
        var road = UnityEngine.Object.FindObjectsOfType<HtrTrack>();
        Do("wait 2");
        Assert.Equal(road.OrderBy(t => t.GetInstanceID()), UnityEngine.Object.FindObjectsOfType<HtrTrack>().OrderBy(t => t.GetInstanceID()));

        // A normal road after a challenge's is a normal one.
        var challengeMode = typeof(HtrLevel).GetField("challengeMode", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
        HtrLevel.Inst.Reset(true, 0, true);
        Assert.True((bool)challengeMode.GetValue(HtrLevel.Inst));
        HtrLevel.Inst.Reset(true, 0, false);
        Assert.False((bool)challengeMode.GetValue(HtrLevel.Inst));

        // A forced step on the last environment stays there.
        var environment = HtrEnvironment.Inst;
        environment.environmentIndex = environment.environments.Length - 1;
        environment.CheckTransition(true);
        Assert.Equal(environment.environments.Length - 1, environment.environmentIndex);
    }
}
