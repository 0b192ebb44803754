// The game's scene, built in code as the engine would load it: every scene object the scripts find
// or read, the UI screens with their text, animator and switch hookups, and plain design values.
// Art is blank (Blanks.cs); prefabs and data assets are wired by Prefabs.cs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Build creates everything in an order that later steps rely on. HtrGame exists before BuildCamera
/// looks it up, and HtrStore exists before the store screen and the popups read its codes. The main
/// menu's garage button exists before the results screen hangs its badge there, and the challenge
/// screen exists before AfterWire counts its entries. Every parentless object goes into roots,
/// which Blanks.Fill receives once the wiring is done.
/// </summary>
public static class Scene
{
    /// <summary>
    /// The one key shared by registering and loading the scene, so both must use this constant and
    /// not a literal.
    /// </summary>
    public const string Name = "Main";

    /// <summary>
    /// Collects each top-level object: everything made through Root, plus the canvas, which is
    /// added by hand. Build replaces it with a new list, so a second build does not carry over the
    /// first build's objects.
    /// </summary>
    static List<GameObject> roots;
    /// <summary>
    /// Written by BuildMainMenu and read by BuildEor. If BuildEor ran first, this would be null,
    /// and Ui would leave the badge unparented and outside roots.
    /// </summary>
    static Transform garageButton;

    public static void Build()
    {
        // Root appends to this list, so it has to exist before the first manager is made.
        roots = new List<GameObject>();

        // Managers first: they wake before the screens that read them.
        var debug = Root("HtrDebug").AddComponent<HtrDebug>();
        debug.extraScoreMultiplier = 1f;
        debug.timeSlowScale = 0.25f;
        debug.timeFastScale = 4f;
        debug.playerCsv = new TextAsset("") { name = "PlayerCsv" };

        var remote = Root("RemoteSync").AddComponent<RemoteSync>();
        var inventory = BuildInventory();
        var handling = Root("HtrHandling").AddComponent<HtrHandling>();
        // The drift timings are plain design values. The over-drift curve is an ease-in-out from
        // (0,0) to (1,1): it starts at 0, ends at 1 and is flat at both ends.
        handling.driftOutTime = 0.25f;
        handling.driftOverTime = 1.5f;
        handling.driftOverCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        handling.driftInTime = 0.25f;
        handling.driftSwitchTime = 0.4f;

        var localisation = Root("Localisation").AddComponent<Localisation>();
        // Set reaches non-public fields, which a direct assignment cannot. When
        // Data/localisation.csv is missing beside the program, DataFile returns null and the table
        // is left null.
        Set(localisation, "table", DataFile("localisation.csv"));

        // These calls depend on each other's order. BuildCamera finds the HtrGame that BuildGame
        // made, and BuildServices must make HtrStore before BuildStore and BuildPopups read its
        // product codes.
        BuildGame();
        BuildLevel();
        BuildEnvironment();
        BuildCamera();
        BuildGarage();
        BuildServices();

        // The screens.
        var canvas = Ui("Canvas", null);
        roots.Add(canvas);
        canvas.AddComponent<Canvas>();
        // A portrait reference resolution, 1080 wide by 1920 high. The item scroll of the garage
        // screen is given the same 1080 width.
        canvas.AddComponent<CanvasScaler>().referenceResolution = new Vector2(1080f, 1920f);
        canvas.AddComponent<SetPixelDragThreshold>();
        var panels = Ui("PanelManager", canvas.transform);
        panels.AddComponent<PanelManager>();
        // Makes one panel object per PanelID value, each with a Panel carrying its id and an
        // Animator. The screen builders below add to these, and the dictionary lets them find
        // their screen by id. All of them start active.
        var screens = new Dictionary<PanelID, GameObject>();
        foreach (PanelID id in Enum.GetValues(typeof(PanelID)))
        {
            var go = Ui(id.ToString(), panels.transform);
            go.AddComponent<Panel>().id = id;
            go.AddComponent<Animator>();
            screens[id] = go;
        }
        // These four screens name the main menu as their back panel. The other screens are left
        // with none set here.
        foreach (PanelID id in new[] { PanelID.Store, PanelID.Settings, PanelID.Garage, PanelID.Challenges })
            screens[id].GetComponent<Panel>().backPanel = screens[PanelID.MainMenu].GetComponent<Panel>();

        // Must come before BuildEor, because it stores the garage button transform that BuildEor
        // parents the "new" badge to.
        var mainMenu = BuildMainMenu(screens[PanelID.MainMenu]);
        BuildHud(screens[PanelID.HUD]);
        BuildEor(screens[PanelID.EOR], mainMenu);
        BuildGarageScreen(screens[PanelID.Garage]);
        BuildUnlock(screens[PanelID.Unlock]);
        // Must come before BuildPopups, which finds the PurchaserNotifier added here and uses it
        // for the Starter Pack's Buy button.
        BuildStore(screens[PanelID.Store]);
        BuildSettings(screens[PanelID.Settings]);
        // Adds the UI_ChallengeMode whose freeCars length AfterWire reads to size the challenge
        // pools, so it must run before AfterWire.
        BuildSmallScreens(screens);
        // FreeCars is not a PanelID screen, so the dictionary does not hold it. It is returned
        // here so that it can be added to the objects switched off at startup.
        var freeCars = BuildFreeCars(canvas.transform);
        BuildNuf(canvas.transform, screens[PanelID.FTUE]);
        BuildPopups(canvas.transform);
        Label(canvas.transform, "DebugInfo", "", TextField.DataField.DebugInfo);

        // Wiring runs before AfterWire, which reads the track pools and prop lists that wiring may
        // have filled. Blanks.Fill comes last and receives every root collected so far.
        Prefabs.Wire();
        AfterWire(inventory);
        Blanks.Fill(roots);

        // Created last, so it wakes after every screen has: then only the main menu and the HUD
        // stay on (HtrGame.TransitionToGame keeps the HUD visible into the race).
        var startup = Root("SceneStartup").AddComponent<SceneStartup>();
        // Collects every screen except the main menu and the HUD, then adds FreeCars, which is
        // outside the dictionary. SceneStartup switches these off.
        var off = new List<GameObject>();
        foreach (var pair in screens)
            if (pair.Key != PanelID.MainMenu && pair.Key != PanelID.HUD)
                off.Add(pair.Value);
        off.Add(freeCars);
        startup.startOff = off.ToArray();
    }

    // ---------------------------------------------------------------- managers

    static HtrInventory BuildInventory()
    {
        var inventory = Root("HtrInventory").AddComponent<HtrInventory>();
        // Two parallel tables of ten entries each. The list length comes from tints, so tintNames
        // needs at least as many entries, or the loop throws IndexOutOfRangeException.
        string[] tintNames = { "White", "Black", "Red", "Orange", "Yellow", "Green", "Cyan", "Blue", "Purple", "Silver" };
        Color[] tints =
        {
            Color.white, new Color(0.1f, 0.1f, 0.1f), Color.red, new Color(1f, 0.5f, 0f), Color.yellow,
            Color.green, Color.cyan, Color.blue, new Color(0.6f, 0.2f, 0.8f), new Color(0.75f, 0.75f, 0.75f),
        };
        var list = new HtrInventory.Tint[tints.Length];
        for (int i = 0; i < list.Length; i++)
            list[i] = new HtrInventory.Tint { name = tintNames[i], tint = tints[i] };
        inventory.rimDecalTints = list;
        // Both fields are non-public, hence Set. Index 0 points at the first tint, named White.
        Set(inventory, "initiallyUnlockedTintIndex", 0);
        Set(inventory, "minSliderValue", 0.1f);
        return inventory;
    }

    static void BuildGame()
    {
        var game = Root("HtrGame").AddComponent<HtrGame>();
        // Both tables have four entries, as many as the rarity probabilities that BuildServices
        // gives HtrGatcha. The sprite array is created with null entries.
        game.rarityChips = new Sprite[4];
        game.rarityColours = new[] { Color.white, new Color(0.2f, 0.5f, 1f), new Color(0.6f, 0.2f, 0.9f), new Color(1f, 0.6f, 0f) };
        game.noRarityColour = Color.gray;

        game.accelleration = 0.5f;
        game.maxTopSpeed = 150f;
        // Holds four entries, starting from no increase and rising in steps of 0.05.
        game.speedIncreasePerDifficulty = new[] { 0f, 0.05f, 0.1f, 0.15f };
        game.tapCooldown = 0.2f;
        game.minTriggerSize = 2f;

        game.scorePerDrift = 1f;
        game.tapScore = 50;
        game.completionScoreMultiplier = 1.5f;

        game.maxCombo = 10;
        game.boostTurns = 3;
        game.comboScoreMultiplier = 2;

        game.maxSteeringAngle = 30f;
        game.turnSmoothing = 0.3f;
        game.speedLinesSpeedMultiplier = 0.05f;
        // HtrPlayer scales jump gravity by the launch speed squared, so a jump's arc is the same
        // at every speed: from the tracks' ramps (a 1 in 5 slope) the car flies about 50 units.
        game.jumpGravity = 0.01f;
        game.jumpRotationAmount = 10f;
        game.maxTiltAngle = 10f;
        game.maxTiltDelta = 2f;
        game.carOffset = Vector3.zero;

        // The two name tables and the shake tables are all laid out in the same order: Perfect,
        // Pass, Fail. The magnitudes and durations fall along that order, from 0.3 for 0.4 down to
        // 0.05 for 0.2.
        game.driftEndAnimNameLeft = new[] { "DriftEnd_Left_Perfect", "DriftEnd_Left_Pass", "DriftEnd_Left_Fail" };
        game.driftEndAnimNameRight = new[] { "DriftEnd_Right_Perfect", "DriftEnd_Right_Pass", "DriftEnd_Right_Fail" };
        game.driftEndShakeMagnitudes = new[] { 0.3f, 0.15f, 0.05f };
        game.driftEndShakeDurations = new[] { 0.4f, 0.3f, 0.2f };
        game.driftLineHeight = 0.05f;
        game.tapSectionSuccessExtraSpeed = 10f;
        game.tapSectionSuccessSpeedDuration = 1f;
        // The curve rises from 0 to its peak of 1 at a fifth of the way, then falls back to 0 at
        // the end. Any value scaled by it, such as the 10 units of extra speed, is largest early
        // and gone at the end.
        game.tapSectionSuccessSpeedCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.2f, 1f), new Keyframe(1f, 0f));
        game.followEffectTapDuration = 0.5f;
        game.trailDestroyDelay = 2f;

        // The three angles are kept in rising order: the skid angle of 20 sits below the maximum
        // of 40, which sits below the over-drift angle of 60.
        game.maxDriftAngle = 40f;
        game.overDriftAngle = 60f;
        game.driftSkidAngle = 20f;

        // Each minimum is kept below its maximum, for both force axes.
        game.crashMaxForceY = 8f;
        game.crashMinForceY = 4f;
        game.crashMaxForceX = 6f;
        game.crashMinForceX = 2f;
        game.crashMaxAngularVelocity = 10f;

        game.maxCarLoopPitch = 2f;
        game.audioMixer = new AudioMixer { name = "MasterMixer" };
        game.goodPingResetTime = 3f;
        game.countdownTime = 3f;
    }

    static void BuildLevel()
    {
        var level = Root("HtrLevel").AddComponent<HtrLevel>();
        // Each entry indexes into trackPools. AfterWire later caps the entries at the last pool
        // index, so with two wired pools {0,0,1,1,2,2} becomes {0,0,1,1,1,1}.
        Set(level, "trackPoolProgression", new[] { 0, 0, 1, 1, 2, 2 });
        Set(level, "trackPoolProgressionFinalLoop", new[] { 1, 2 });
        Set(level, "numEndTracks", 2);
        Set(level, "trackSwitchDelay", 1f);
    }

    static void BuildEnvironment()
    {
        var env = Root("HtrEnvironment").AddComponent<HtrEnvironment>();
        env.transitionTime = 2f;
        // The score thresholds rise 2000, 6000, 15000. The last entry uses int.MaxValue, which no
        // int score can exceed.
        env.environments = new[]
        {
            Environment(2000, new Color(0.55f, 0.75f, 0.95f), new Color(0.9f, 0.6f, 0.3f), new Color(0.3f, 0.3f, 0.4f)),
            Environment(6000, new Color(0.95f, 0.6f, 0.4f), new Color(0.8f, 0.3f, 0.5f), new Color(0.2f, 0.2f, 0.3f)),
            Environment(15000, new Color(0.1f, 0.1f, 0.25f), new Color(0.2f, 0.8f, 0.9f), new Color(0.9f, 0.2f, 0.7f)),
            Environment(int.MaxValue, new Color(0.05f, 0.05f, 0.05f), new Color(1f, 0.9f, 0.2f), new Color(0.9f, 0.1f, 0.1f)),
        };
        env.challengeEnvironments = new[]
        {
            Environment(int.MaxValue, new Color(0.9f, 0.5f, 0.8f), new Color(0.2f, 0.9f, 0.9f), new Color(0.9f, 0.3f, 0.8f)),
            Environment(int.MaxValue, new Color(0.6f, 0.8f, 0.6f), new Color(0.3f, 0.6f, 0.2f), new Color(0.5f, 0.4f, 0.2f)),
        };
        env.localChallengeEnvironment = Environment(int.MaxValue, new Color(0.2f, 0.1f, 0.3f), new Color(1f, 0.4f, 0.1f), new Color(0.4f, 0.1f, 0.6f));
        // This is only the starting value. Environment gives every entry an empty follow-prop
        // list, and AfterWire sets the chance to -1 if any main environment still has none after
        // wiring.
        Set(env, "propFollowConfigChance", 0.3f);
        Set(env, "propFillPercentages", new[] { 0.25f, 0.5f, 0.75f });
        Set(env, "elevatedPropFillPercentages", new[] { 0.25f, 0.5f });
        Set(env, "propSwitchCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        Set(env, "followLinePulseColor", Color.white);
        Set(env, "followLinePulseTime", 0.3f);
        Set(env, "followLinePulseCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0f)));
    }

    /// <summary>
    /// Turns the two given colours into the colours array. The prop arrays start empty rather than
    /// null, and AfterWire checks them after wiring.
    /// </summary>
    static HtrEnvironment.EnvironmentTransition Environment(int scoreToProgress, Color fog, Color a, Color b)
    {
        return new HtrEnvironment.EnvironmentTransition
        {
            scoreToProgress = scoreToProgress,
            fogColour = fog,
            colours = new[] { a, b },
            propSpreadPrefabs = new HtrProp[0],
            propFollowPrefabs = new HtrProp[0],
        };
    }

    static void BuildCamera()
    {
        // The camera hangs under a pivot, which HtrCamera receives as its pivot. The MainCamera
        // tag is what Unity's Camera.main searches for.
        var pivot = Root("CameraPivot");
        var camGo = Obj("MainCamera", pivot.transform);
        camGo.tag = "MainCamera";
        var cam = camGo.AddComponent<Camera>();
        cam.fieldOfView = 60f;
        var anim = camGo.AddComponent<Animator>();
        var camera = camGo.AddComponent<HtrCamera>();
        // A light that keeps over the camera, turning with it about the vertical axis.
        var light = Root("SunLight").AddComponent<MatchTransform>();
        light.targetTransform = camGo.transform;
        // The chained assignment sets all five flags to true. The light's Y position and its X and
        // Z rotation are not matched here.
        light.matchPosition = light.posX = light.posZ = light.matchRotation = light.rotY = true;
        Set(camera, "anim", anim);
        Set(camera, "pivot", pivot.transform);
        // The intro, jump and landing tables have two clip names each.
        Set(camera, "introAnimNames", new[] { "Intro_1", "Intro_2" });
        Set(camera, "jumpAnimNames", new[] { "Jump_1", "Jump_2" });
        Set(camera, "landingAnimNames", new[] { "Land_1", "Land_2" });
        Set(camera, "garagePosition", new Vector3(4f, 2f, -6f));
        Set(camera, "garageRotation", new Vector3(12f, -30f, 0f));
        camera.inGamePosition = new Vector3(0f, 5f, -9f);
        Set(camera, "inGameRotation", new Vector3(18f, 0f, 0f));
        Set(camera, "transitionCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        Set(camera, "driftRotY", 8f);
        Set(camera, "driftRotZ", 4f);
        Set(camera, "driftRotSmoothing", 5f);
        Set(camera, "driftFov", 66f);
        Set(camera, "shakeCurve", AnimationCurve.Linear(0f, 1f, 1f, 0f));
        Set(camera, "boostFov", 75f);
        Set(camera, "boostFovInTime", 0.3f);
        Set(camera, "boostShakeMagnitude", 0.05f);
        Set(camera, "pulseCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f)));
        // The three drift-exit tables have three entries each, as many as the drift-end tables in
        // BuildGame, and in the same order.
        Set(camera, "driftExitFovs", new[] { 70f, 65f, 60f });
        Set(camera, "driftExitFovPulseInTime", new[] { 0.15f, 0.15f, 0.15f });
        Set(camera, "driftExitFovPulseOutTime", new[] { 0.4f, 0.4f, 0.4f });
        // The effects object hangs under the camera, so it moves with it. It starts inactive.
        var challengeFx = Obj("LocalChallengeEffects", camGo.transform);
        challengeFx.SetActive(false);
        Set(camera, "localChallengeEffects", challengeFx);
        Set(camera, "tapTriggerEffectDuration", 0.3f);
        // Seven field-of-view steps rising from 62 to 75. The top step equals tapSectionFov and
        // boostFov.
        Set(camera, "tapTriggerFov", new[] { 62f, 64f, 66f, 68f, 70f, 72f, 75f });
        Set(camera, "tapTriggerShakeMagnitude", 0.1f);
        Set(camera, "tapSectionEffectDuration", 0.8f);
        Set(camera, "tapSectionFov", 75f);
        Set(camera, "tapSectionShakeMagnitude", 0.2f);
        Set(camera, "tapSectionTimeScale", 0.5f);
        Set(camera, "jumpLandingEffectDuration", 0.3f);
        Set(camera, "jumpLandingShakeMagnitude", 0.2f);
        Set(camera, "jumpLandingRandomisation", 0.1f);
        Set(camera, "jumpLandingDropTime", 0.4f);
        Set(camera, "jumpLandingDropCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.3f, 1f), new Keyframe(1f, 0f)));
        Set(camera, "jumpLandingDropY", -0.5f);
        Set(camera, "jumpLandingDropZ", -0.3f);
        Set(camera, "jumpLandingDropRangeX", 0.3f);
        camera.introAnimDuration = 2f;

        var speedLines = Obj("SpeedLinesVfx", camGo.transform);
        speedLines.SetActive(false);
        // This finds the HtrGame made by BuildGame. Had BuildGame not run yet, FindObjectOfType
        // would return null and this line would throw a NullReferenceException.
        UnityEngine.Object.FindObjectOfType<HtrGame>().speedLinesVfx = speedLines;
    }

    static void BuildGarage()
    {
        var root = Root("Garage");
        var garage = root.AddComponent<Garage>();
        var set = Obj("GarageSet", root.transform);
        garage.garageAnim = set.AddComponent<Animator>();
        var swivel = Obj("Swivel", root.transform);
        // The car parent hangs under Swivel, so any rotation of the swivel carries the car with
        // it.
        garage.carParent = Obj("CarParent", swivel.transform).transform;

        var rig = Obj("GarageCameraRig", root.transform);
        garage.garageCameraAnim = rig.AddComponent<Animator>();
        var camGo = Obj("GarageCamera", rig.transform);
        // The starting position matches the first locator, the overview at (0, 2, -7). The field
        // of view of 40 also matches that locator's.
        camGo.transform.localPosition = new Vector3(0f, 2f, -7f);
        var cam = camGo.AddComponent<Camera>();
        cam.fieldOfView = 40f;
        garage.cameraTrans = camGo.transform;
        garage.cameraMoveSpeed = 2f;

        var locators = Obj("CameraLocators", root.transform);
        // One view per CameraPositions entry: overview, body, front, middle, back, rims, trail.
        Vector3[] positions =
        {
            new Vector3(0f, 2f, -7f), new Vector3(3f, 1.5f, -5f), new Vector3(0f, 1f, 4.5f), new Vector3(4.5f, 1f, 0f),
            new Vector3(0f, 1.2f, -4.5f), new Vector3(3f, 0.5f, 1.5f), new Vector3(-4f, 1.5f, -5f),
        };
        // Builds one locator for each table entry, casting the index to CameraPositions, so the
        // table must keep the enum's order. Each locator faces (0, 0.5, 0), where CameraCenter
        // sits. For example, the front locator at (0, 1, 4.5) looks along (0, -0.5, -4.5), back
        // toward the car and slightly down.
        for (int i = 0; i < positions.Length; i++)
        {
            var loc = Obj(((CameraPositions)i).ToString(), locators.transform);
            loc.transform.localPosition = positions[i];
            loc.transform.localRotation = Quaternion.LookRotation(new Vector3(0f, 0.5f, 0f) - positions[i]);
            var locator = loc.AddComponent<CameraLocator>();
            locator.positionID = (CameraPositions)i;
            // Only the overview uses the wider 40. Every close-up view uses 35.
            locator.cameraFOV = i == 0 ? 40f : 35f;
        }
        var center = Obj("CameraCenter", root.transform);
        center.transform.localPosition = new Vector3(0f, 0.5f, 0f);
        Set(garage, "cameraLocatorContainer", locators.transform);
        Set(garage, "cameraCenterLocator", center.transform);
        Set(garage, "cam", cam);
        // Both curves start and end at 0 and peak at 1 halfway. Whatever they scale is full in the
        // middle of a move and gone at its ends.
        Set(garage, "cameraBowCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        Set(garage, "lookAtCarCurve", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f)));
        Set(garage, "swivel", swivel.transform);
    }

    static void BuildServices()
    {
        var controls = Root("HtrControls").AddComponent<HtrControls>();
        Set(controls, "garageRotationSpeed", 360f);
        Set(controls, "garageRotationDamping", 0.9f);
        Set(controls, "minGarageTouchY", 0.2f);
        Set(controls, "maxGarageTouchY", 0.8f);

        var gatcha = Root("HtrGatcha").AddComponent<HtrGatcha>();
        // The four probabilities add up to 1.0 (0.6 + 0.28 + 0.1 + 0.02).
        gatcha.carRarityProbabilities = new[] { 0.6f, 0.28f, 0.1f, 0.02f };

        var store = Root("HtrStore").AddComponent<HtrStore>();
        store.paidScoreMultiplier = 2f;
        store.fppTimeLimitHours = 48f;
        store.fppItems = new[] { "C01", "P05", "T02" };
        store.fppLootBoxes = 3;
        store.fppCode = "starter_pack";
        store.doubleXpcode = "double_xp";
        store.noAdsCode = "no_ads";
        // BuildStore reads entries 0 to 2 of this table by index for its three box buttons. With
        // fewer than three entries, that loop throws IndexOutOfRangeException.
        store.boxProducts = new[]
        {
            new HtrStore.BoxProduct { code = "Box_1", boxesAwarded = 1 },
            new HtrStore.BoxProduct { code = "Box_5", boxesAwarded = 5 },
            new HtrStore.BoxProduct { code = "Box_10", boxesAwarded = 10 },
        };

        var trailer = Root("HtrTrailer").AddComponent<HtrTrailer>();
        trailer.trailerTime = 60f;
        trailer.trailerCarRandomiseInterval = 5f;
        trailer.trailerEnvironmentCycleInterval = 10f;
        trailer.trailerEnvironmentCycleTime = 2f;
        trailer.trailerTrackDestroyTime = 1f;
        trailer.trailerRotationSpeed = 10f;
        trailer.gameObject.AddComponent<AudioOnStartTrigger>();

        Root("Purchaser").AddComponent<Purchaser>();
        var ads = Root("AdHandler").AddComponent<AdHandler>();
        ads.garageInterstitialInterval = 120f;
        ads.bonusXp = 100f;
        ads.percentageXp = 0.5f;
        Root("Leaderboards").AddComponent<Leaderboards>().leaderboardID = "high_score";
        Root("VOHandler").AddComponent<VOHandler>();
        Root("LowEndDevice").AddComponent<LowEndDevice>();
        var app = Root("App").AddComponent<App>();
        app.showFPS = false;
        app.logLogs = false;
        app.logWarnings = false;
        Root("TenjinHandler").AddComponent<TenjinHandler>();
        Set(Root("Region").AddComponent<Region>(), "m_editorRegion", Region.ERegion.US);
        // The list is empty but not null.
        Root("Pooling").AddComponent<Pooling>().poolableObjects = new List<Pooling.PoolableObject>();
        // Unity's UI receives clicks and touches only through an EventSystem in the scene.
        Root("EventSystem").AddComponent<UnityEngine.EventSystems.EventSystem>();
        Root("Screenshot").AddComponent<Screenshot>();
    }

    // ---------------------------------------------------------------- screens

    static GameObject BuildMainMenu(GameObject panel)
    {
        var menu = panel.AddComponent<UI_MainMenu>();
        // The menu's "On" clip, entered whenever the menu shows, runs its Init (the XP bar).
        var anim = panel.GetComponent<Animator>();
        anim.defaultState = "On";
        anim.AddEvent("On", 0f, "Init");
        panel.AddComponent<FirstInteractionLogger>();
        Label(panel.transform, "PlayerLevel", "1", TextField.DataField.PlayerLevel);
        // Bar returns the Slider, and Set stores it in the menu's non-public field.
        Set(menu, "xpSlider", Bar(panel.transform, "XpBar"));
        Set(menu, "slideTime", 0.5f);
        Label(panel.transform, "HighScore", "0", TextField.DataField.HighScore);
        Label(panel.transform, "XpBoostTimer", "", TextField.DataField.XpTimer);
        Label(panel.transform, "XpBoostDuration", "", TextField.DataField.BoostXPDuration);
        Label(panel.transform, "XpBoostButton", "Watch an ad for bonus XP").gameObject.AddComponent<NoAdDisable>();
        Set(menu, "challengeButton", Ui("ChallengeButton", panel.transform));
        Set(menu, "hourLootBox", Ui("HourLootBoxButton", panel.transform));
        menu.globalNotification = Ui("GlobalNotification", panel.transform);
        // Switch returns the inner object, while its EnableSwitch sits on the holder above. The
        // social button's transform is therefore the child that the switch shows and hides.
        menu.socialButtonTransform = Switch(panel.transform, "SocialButton", EnableSwitch.DataField.Social).transform;
        Switch(panel.transform, "StoreButton", EnableSwitch.DataField.StoreButton);
        Switch(panel.transform, "FppButton", EnableSwitch.DataField.FppButton);
        Switch(panel.transform, "LocalChallengeButton", EnableSwitch.DataField.LocalChallenge);
        Ui("FreeCarsButton", panel.transform).AddComponent<UI_FreeCarsNotifier>();
        // Kept for BuildEor, which puts the garage "new" badge on this button.
        garageButton = Ui("GarageButton", panel.transform).transform;
        return panel;
    }

    static void BuildHud(GameObject panel)
    {
        var hud = panel.AddComponent<UI_HUD>();
        hud.totalCountdownTime = 3f;
        Set(hud, "introCountInverval", 1f);
        Set(hud, "countDownTurnBuffer", 1.5f);

        // Each score text gets its own Animator. The HUD keeps references to the animators, and
        // the labels stay hooked to their data fields.
        var full = Label(panel.transform, "Score", "0", TextField.DataField.FullScore);
        hud.fullScoreAnim = full.gameObject.AddComponent<Animator>();
        var high = Label(panel.transform, "HighScore", "0", TextField.DataField.HighScore);
        hud.highScoreAnim = high.gameObject.AddComponent<Animator>();
        hud.tickerScoreText = Label(panel.transform, "ScoreTicker", "");
        hud.tickerScoreAnim = hud.tickerScoreText.gameObject.AddComponent<Animator>();
        // The cast holds because Ui adds a RectTransform to every object it makes, and Label is
        // built with Ui.
        Set(hud, "scoreTicker", (RectTransform)hud.tickerScoreText.transform);
        Set(hud, "scoreTickerOffset", new Vector3(0f, 120f, 0f));
        var combo = Label(panel.transform, "Combo", "", TextField.DataField.Combo);
        Set(hud, "comboAnim", combo.gameObject.AddComponent<Animator>());
        // ComboCount is a child of Combo, so it shows and hides with the combo text.
        Label(combo.transform, "ComboCount", "", TextField.DataField.ComboNew);

        // The completion banner: its clip multiplies the score, then hands over to the results.
        var bonus = Ui("CompletionBonus", panel.transform);
        Label(bonus.transform, "CompletionBonus", "", TextField.DataField.CompletionBonus);
        var bonusAnim = bonus.AddComponent<Animator>();
        // The clip runs MultScore at 1 s and TriggerEor at 2.5 s, so the results follow 1.5 s
        // after the score is multiplied. The banner starts inactive, so the clip starts only when
        // the banner is shown.
        bonusAnim.defaultState = CompletionBonusClip.State;
        bonusAnim.AddEvent(CompletionBonusClip.State, 1f, "MultScore");
        bonusAnim.AddEvent(CompletionBonusClip.State, 2.5f, "TriggerEor");
        // The relay needs the HUD, because the clip events reach only components on the banner's
        // own object.
        bonus.AddComponent<CompletionBonusClip>().hud = hud;
        bonus.SetActive(false);
        Set(hud, "completionBonus", bonus);
        Set(hud, "pfxFireworks", Ui("Fireworks", panel.transform).AddComponent<ParticleSystem>());
        Set(hud, "completionBonusTickUpTime", 0.5f);
        Set(hud, "completionBonusDelay", 1f);
        hud.fullScoreTickUpTime = 0.5f;
        hud.fullScoreTickUpCurve = AnimationCurve.EaseInOut(0f, 0f, 1f, 1f);
        hud.tickerHideDelay = 1f;

        var timer = Label(panel.transform, "Timer", "", TextField.DataField.Timer);
        var timerAnim = timer.gameObject.AddComponent<Animator>();
        // The timer's Animator is driven by the RoundTime data field.
        timer.gameObject.AddComponent<AnimationField>().type = AnimationField.DataField.RoundTime;
        Set(hud, "hudTimerBarAnim", timerAnim);
        Set(hud, "timerFill", Bar(panel.transform, "TimerBar"));
        Set(hud, "timerBonusFill", Bar(panel.transform, "TimerBonusBar"));
        hud.timerEndPfx = Ui("TimerEndPfx", panel.transform);
        hud.timerBonusEndPfx = Ui("TimerBonusEndPfx", panel.transform);
        Label(panel.transform, "TimeLimit", "", TextField.DataField.TimeLimit);
        Label(panel.transform, "ExtraTime", "", TextField.DataField.ExtraTIme);

        var status = Ui("Status", panel.transform);
        status.AddComponent<Animator>();
        status.AddComponent<AnimationField>().type = AnimationField.DataField.Status;
        Label(status.transform, "Status", "", TextField.DataField.Status1);

        Set(hud, "comboShakeCurve", AnimationCurve.Linear(0f, 0f, 1f, 1f));
        Set(hud, "maxShakeCombo", 10);
        // The four combo levels, 3, 5, 8 and 12, are listed in rising order, each with its own
        // popup text.
        Set(hud, "popupTexts", new[]
        {
            new UI_HUD.ComboPopupText { comboLevel = 3, popupText = "GREAT!" },
            new UI_HUD.ComboPopupText { comboLevel = 5, popupText = "AWESOME!" },
            new UI_HUD.ComboPopupText { comboLevel = 8, popupText = "INSANE!" },
            new UI_HUD.ComboPopupText { comboLevel = 12, popupText = "LEGENDARY!" },
        });
    }

    static void BuildEor(GameObject panel, GameObject mainMenu)
    {
        var eor = panel.AddComponent<UI_EOR>();
        eor.eorTriggerDelay = 1f;
        Set(eor, "carLocator", Obj("CarLocator", panel.transform).transform);
        Set(eor, "eorStartDelay", 0.5f);
        Set(eor, "eorInterval", 0.5f);
        Set(eor, "scoreTickUpTime", 0.5f);
        Set(eor, "barTickUpTime", 1f);
        // This is the Animator that the Build loop added to the panel, not a new one.
        Set(eor, "panelAnim", panel.GetComponent<Animator>());

        var score = Label(panel.transform, "Score", "0", TextField.DataField.FullScore);
        score.gameObject.AddComponent<Animator>();
        score.gameObject.AddComponent<AnimationField>().type = AnimationField.DataField.EorScore;
        // The high score text sits inside the object that the HighScore switch turns on, so it
        // shows only while the switch enables it.
        var high = Switch(panel.transform, "HighScoreGroup", EnableSwitch.DataField.HighScore);
        var highText = Label(high.transform, "HighScore", "0", TextField.DataField.HighScore);
        Set(eor, "highScoreAnim", highText.gameObject.AddComponent<Animator>());
        highText.gameObject.AddComponent<AnimationField>().type = AnimationField.DataField.NewHighScore;

        Label(panel.transform, "PlayerLevel", "1", TextField.DataField.PlayerLevel);
        var playerBar = Bar(panel.transform, "PlayerXpBar");
        Set(eor, "playerXpSlider", playerBar);
        Set(eor, "playerXPAnim", playerBar.gameObject.AddComponent<Animator>());
        Label(panel.transform, "CarName", "", TextField.DataField.CarName);
        Label(panel.transform, "CarLevel", "", TextField.DataField.CarLevel);
        var carBar = Bar(panel.transform, "CarXpBar");
        Set(eor, "carXpSlider", carBar);
        Set(eor, "carXPAnim", carBar.gameObject.AddComponent<Animator>());
        Set(eor, "xpFillWeight", AnimationCurve.Linear(0f, 0f, 1f, 1f));

        // The button label and the claimed label are separate objects for the screen to switch
        // between. NoAdDisable sits on the button.
        var doubleXp = Label(panel.transform, "DoubleXpButton", "Watch an ad for double XP").gameObject;
        doubleXp.AddComponent<NoAdDisable>();
        Set(eor, "doubleScoreButtonHierarchy", doubleXp);
        Set(eor, "doubleScoreClaimedHierarchy", Label(panel.transform, "DoubleXpClaimed", "Double XP claimed").gameObject);
        var mult = Ui("XpMultiplier", panel.transform);
        Set(eor, "xpMultHierarchy", mult);
        Set(eor, "multText", Label(mult.transform, "XpMultiplier", ""));
        Set(eor, "garageButton", Ui("GarageButton", panel.transform).transform);
        Set(eor, "crateContainerTrans", Ui("Crates", panel.transform).transform);
        // The garage "new" badge sits on the main menu's garage button.
        eor.garageNotification = Label(garageButton, "NewNotification", "Garage NEW").gameObject;
        var restart = Ui("RestartButton", panel.transform);
        var home = Ui("HomeButton", panel.transform);
        // The restart and home buttons are the objects listed for challenge mode, under the field
        // name as it stands.
        Set(eor, "challangeModeDisable", new[] { restart, home });
        Set(eor, "challengeModeFailed", Label(panel.transform, "ChallengeFailed", "Challenge Failed").gameObject);
        Set(eor, "challengeModeSuccess", Label(panel.transform, "ChallengeComplete", "Challenge Complete!").gameObject);
    }

    static void BuildGarageScreen(GameObject panel)
    {
        var garage = panel.AddComponent<UI_Garage>();
        // The screen's entry clip fills the carousel for the category Init opened (the car button is off there).
        panel.GetComponent<Animator>().AddEvent("On", 0f, "RefreshShopItems");
        garage.partFlashCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(0.5f, 1f), new Keyframe(1f, 0f));
        // A plain Standard-shader material is given a gray _Tint.
        garage.disabledPanelMaterial = new Material(Shader.Find("Standard")) { name = "DisabledPanel" };
        garage.disabledPanelMaterial.SetColor("_Tint", Color.gray);

        var colorButton = Ui("ColorButton", panel.transform);
        Set(garage, "colorIcon", Ui("ColorIcon", colorButton.transform).AddComponent<Image>());
        Set(garage, "colorImage", Ui("ColorImage", colorButton.transform).AddComponent<Image>());
        Set(garage, "colorRawImage", Ui("ColorRawImage", colorButton.transform).AddComponent<RawImage>());
        Set(garage, "colorPopupAnim", colorButton.AddComponent<Animator>());
        // Before the tint select and the refresh run, the click first hands over this button's own
        // Animator, just as the category buttons do.
        colorButton.AddComponent<Button>().onClick.AddListener(() => { garage.NextButtonAnim = colorButton.GetComponent<Animator>(); garage.SetTintSelect(); garage.RefreshShopItems(); });
        Set(garage, "confirmFlipBtnAnim", Ui("ConfirmFlipButton", panel.transform).AddComponent<Animator>());
        Set(garage, "selectMenuAnimator", Ui("SelectMenu", panel.transform).AddComponent<Animator>());

        var categories = Ui("Categories", panel.transform);
        var notes = new GameObject[8];
        // Makes eight category buttons, casting each index to HtrInventory.SlotType for its name.
        // Each button gets a "NEW" label, which is collected into notes in the same order.
        for (int i = 0; i < notes.Length; i++)
        {
            var button = Ui(((HtrInventory.SlotType)i) + "Button", categories.transform);
            notes[i] = Label(button.transform, "NewNotification", ((HtrInventory.SlotType)i) + " NEW").gameObject;
            // A category button hands its own animator on, opens its category and fills the carousel.
            var category = i;
            var buttonAnim = button.AddComponent<Animator>();
            button.AddComponent<Button>().onClick.AddListener(() => { garage.NextButtonAnim = buttonAnim; garage.SetCategory(category); garage.RefreshShopItems(); });
            // Slot 0 is the one the garage uses as its car category button and animator.
            if (i == 0)
            {
                Set(garage, "carCategoryButton", button.GetComponent<Button>());
                Set(garage, "carCategoryButtonAnim", buttonAnim);
            }
            if (i == (int)HtrInventory.SlotType.Back)
                Set(garage, "nufCategoryButton", button.transform);
        }
        Set(garage, "categoryNotifications", notes);

        var scroll = Ui("ItemScroll", panel.transform);
        ((RectTransform)scroll.transform).sizeDelta = new Vector2(1080f, 400f);
        var holder = Ui("Items", scroll.transform);
        var colors = Ui("Colors", panel.transform);
        var scrollRect = scroll.AddComponent<ScrollRect>();
        // The ScrollRect and ShrinkScrollEdgeItems both take the Items holder as their content, so
        // they act on the same list that the garage fills.
        scrollRect.content = (RectTransform)holder.transform;
        Set(garage, "buttonScroll", scrollRect);
        Set(garage, "buttonHolder", (RectTransform)holder.transform);
        Set(garage, "colorButtonHolder", (RectTransform)colors.transform);
        Set(garage, "itemGridLayout", holder.AddComponent<GridLayoutGroup>());
        var shrink = scroll.AddComponent<ShrinkScrollEdgeItems>();
        Set(shrink, "content", (RectTransform)holder.transform);
        Set(garage, "scrollShrink", shrink);
        var confirm = Ui("ConfirmOverlay", panel.transform);
        Set(garage, "confirmOverlay", (RectTransform)confirm.transform);
        Label(confirm.transform, "EquipLabel", "EQUIP");
        Set(garage, "snapTime", 0.2f);
        Set(garage, "snapCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        Set(garage, "snapCenterLoc", Ui("SnapCenter", scroll.transform).transform);
        Set(garage, "carouselSpacingCards", 20f);
        Set(garage, "carouselSpacingVehicles", 40f);

        garage.txtCarName = Label(panel.transform, "CarName", "", TextField.DataField.CarName);
        Label(panel.transform, "CarRarity", "", TextField.DataField.CarRarity);
        Label(panel.transform, "CarLevel", "", TextField.DataField.CarLevel);
        Label(panel.transform, "PrevCarLevel", "", TextField.DataField.PrevCarLevel);
        Label(panel.transform, "PartName", "", TextField.DataField.PartName);
        Set(garage, "imgCarBadge", Ui("CarBadge", panel.transform).AddComponent<Image>());
        Switch(panel.transform, "SelectedIndicator", EnableSwitch.DataField.SelectedIndicator);

        var stats = Ui("Stats", panel.transform);
        Set(garage, "xpSlider", Bar(stats.transform, "CarXpBar"));
        // For each stat word this sets two fields. For example, "speed" gives speedInitialSlider
        // on a bar named SpeedBar, and speedContributionSlider on SpeedContributionBar.
        foreach (var stat in new[] { "speed", "time", "flair" })
        {
            Set(garage, stat + "InitialSlider", Bar(stats.transform, Cap(stat) + "Bar"));
            Set(garage, stat + "ContributionSlider", Bar(stats.transform, Cap(stat) + "ContributionBar"));
        }
        Set(garage, "speedBarAnim", Ui("SpeedBarAnim", stats.transform).AddComponent<Animator>());
        // The handling animator is placed on the object named TimeBarAnim.
        Set(garage, "handlingBarAnim", Ui("TimeBarAnim", stats.transform).AddComponent<Animator>());
        Set(garage, "flairBarAnim", Ui("FlairBarAnim", stats.transform).AddComponent<Animator>());
        Label(stats.transform, "Speed", "", TextField.DataField.Speed);
        Label(stats.transform, "Time", "", TextField.DataField.Time);
        Label(stats.transform, "Multiplier", "", TextField.DataField.Flair);
        Set(garage, "speedDeltaText", Label(stats.transform, "SpeedDelta", ""));
        Set(garage, "timeDeltaText", Label(stats.transform, "TimeDelta", ""));
        Set(garage, "scoreDeltaText", Label(stats.transform, "MultiplierDelta", ""));
        Set(garage, "sliderLerpTime", 0.3f);
        Set(garage, "sliderStopSpeed", 50f);
        Set(garage, "sliderLerpCurve", AnimationCurve.EaseInOut(0f, 0f, 1f, 1f));
        Set(garage, "deltaIncreaseColor", Color.green);
        Set(garage, "deltaDecreaseColor", Color.red);
        // The shown speed range runs from 100 to 200.
        Set(garage, "minSpeedDisplayed", 100f);
        Set(garage, "maxSpeedDisplayed", 200f);
    }

    static void BuildUnlock(GameObject panel)
    {
        var unlock = panel.AddComponent<UI_Unlock>();
        var anim = panel.GetComponent<Animator>();
        // The crate clips: opening shows the banner, then the reward is ready; claiming finishes and
        // closes the screen; the restart clip sets up the next crate.
        anim.AddEvent("Open", 0.8f, "ShowCarBanner");
        anim.AddEvent("Open", 1.2f, "ProgressUnlock");
        anim.AddEvent("Claim", 0.8f, "ProgressUnlock");
        anim.AddEvent("Claim", 1f, "NavigateBack");
        anim.AddEvent("Restart", 0.8f, "InitUnlock");
        Set(unlock, "panelAnim", anim);
        var crate = Ui("Crate", panel.transform);
        // The crate's Animator is separate from the panel's, where the Open, Claim and Restart
        // events are attached.
        Set(unlock, "unlockAnim", crate.AddComponent<Animator>());
        Set(unlock, "storeUrl", "https://store.example/app");

        var carHolder = Obj("CarHolder", panel.transform);
        Set(unlock, "carHolder", carHolder);
        var itemHolder = Ui("ItemHolder", panel.transform);
        Set(unlock, "itemHolder", itemHolder);
        // The item display is a GarageItemButton under the item holder, with the rarity text
        // beside it.
        Set(unlock, "itemDisplay", Ui("ItemDisplay", itemHolder.transform).AddComponent<GarageItemButton>());
        Set(unlock, "rarityText", Label(itemHolder.transform, "Rarity", ""));
        Label(panel.transform, "PartName", "", TextField.DataField.PartName);

        var banner = Ui("CarBanner", panel.transform);
        Set(unlock, "carBanner", banner);
        Set(unlock, "bannerCarHolder", Obj("BannerCarHolder", banner.transform).transform);
        Set(unlock, "txtCarTypeBanner", Label(banner.transform, "BannerCarName", ""));
        Set(unlock, "imgCarBadgeBanner", Ui("BannerCarBadge", banner.transform).AddComponent<Image>());
        Set(unlock, "txtCarType", Label(panel.transform, "CarName", ""));
        Set(unlock, "imgCarBadge", Ui("CarBadge", panel.transform).AddComponent<Image>());
        Set(unlock, "txtPartType", Label(panel.transform, "PartType", ""));
        Set(unlock, "rewardOffsetRectTrans", (RectTransform)Ui("Reward", panel.transform).transform);
        // The reward is offset by 0 by default and by 150 for a car part.
        Set(unlock, "rewardOffsetDefault", 0f);
        Set(unlock, "rewardOffsetCarPart", 150f);
        var buttons = Ui("Buttons", panel.transform);
        Set(unlock, "buttonContainer", buttons);
        Set(unlock, "reRollButton", Ui("ReRollButton", buttons.transform));
        Ui("ClaimButton", buttons.transform);
    }

    static void BuildStore(GameObject panel)
    {
        var store = panel.AddComponent<UI_Store>();
        // The buttons' clicks, as the inspector sets them: the product codes are HtrStore's.
        var notifier = panel.AddComponent<PurchaserNotifier>();
        var codes = UnityEngine.Object.FindObjectOfType<HtrStore>();
        var fpp = Switch(panel.transform, "FppButton", EnableSwitch.DataField.FppButton);
        store.fppButton = fpp.AddComponent<Button>();
        store.fppButton.onClick.AddListener(notifier.OpenFpp);
        store.fppAnim = fpp.AddComponent<Animator>();
        Label(fpp.transform, "FppPrice", "", TextField.DataField.FppPrice);
        store.fppCountdownHierarchy = Ui("FppCountdown", fpp.transform);
        Label(store.fppCountdownHierarchy.transform, "FppTimer", "", TextField.DataField.FppTimer);
        var doubleXp = Switch(panel.transform, "DoubleXpButton", EnableSwitch.DataField.DoubleXp);
        store.doubleXPButton = doubleXp.AddComponent<Button>();
        // The lambda keeps the HtrStore reference and reads doubleXpcode when clicked, so a later
        // change to the field is what gets bought.
        store.doubleXPButton.onClick.AddListener(() => notifier.PurchaseProduct(codes.doubleXpcode));
        store.doubleXp = doubleXp.AddComponent<Animator>();
        Label(doubleXp.transform, "DoubleXpPrice", "", TextField.DataField.DoubleXpPrice);
        var noAds = Switch(panel.transform, "NoAdsButton", EnableSwitch.DataField.NoAds);
        store.noAdsButton = noAds.AddComponent<Button>();
        store.noAdsButton.onClick.AddListener(() => notifier.PurchaseProduct(codes.noAdsCode));
        store.noAdsAnim = noAds.AddComponent<Animator>();
        Label(noAds.transform, "NoAdsPrice", "", TextField.DataField.NoAdsPrice);
        // Runs i from 1 to 3, pairing product i-1 with the price field named by i. For example, i
        // = 2 buys Box_5 and shows BoxProductPrice2. Enum.Parse throws if a field of that name
        // does not exist.
        for (int i = 1; i <= 3; i++)
        {
            var box = Ui("BoxButton" + i, panel.transform);
            // Declared inside the loop body, so each button's lambda keeps its own code.
            string code = codes.boxProducts[i - 1].code;
            box.AddComponent<Button>().onClick.AddListener(() => notifier.PurchaseProduct(code));
            Label(box.transform, "BoxPrice" + i, "", (TextField.DataField)Enum.Parse(typeof(TextField.DataField), "BoxProductPrice" + i));
        }
    }

    static void BuildSettings(GameObject panel)
    {
        var settings = panel.AddComponent<UI_Settings>();
        // The button's label: "Mute" while the sound plays (S_Mute on), "Unmute" while it is off.
        Set(settings, "muteTextGameObject", Label(panel.transform, "MuteButton", "Mute").gameObject);
        Set(settings, "unmuteTextGameObject", Label(panel.transform, "UnmuteButton", "Unmute").gameObject);
        // Switch returns the inner object, so the restore button itself is the object handed over.
        Set(settings, "restoreGameObject", Switch(panel.transform, "RestorePurchasesButton", EnableSwitch.DataField.RestorePurchasesButton));
    }

    static void BuildSmallScreens(Dictionary<PanelID, GameObject> screens)
    {
        // The pause cooldown is 1 s.
        screens[PanelID.Pause].AddComponent<UI_Pause>().pauseCooldown = 1f;
        Label(screens[PanelID.Pause].transform, "Title", "Paused");

        var cont = screens[PanelID.Continue].AddComponent<UI_Continue>();
        cont.countDown = 3f;
        // The prompt and the countdown each get their own container under the Continue screen,
        // with a text inside, stored in fields named as they stand.
        cont.continueContainer = Ui("ContinuePrompt", cont.transform);
        cont.timeLeftText = Label(cont.continueContainer.transform, "TimeLeft", "");
        cont.countDownContainer = Ui("CountDown", cont.transform);
        cont.contdownText = Label(cont.countDownContainer.transform, "CountDown", "");

        var doubleXp = screens[PanelID.DoubleXP].AddComponent<UI_DoubleXP>();
        Set(doubleXp, "timeBoostHierarchy", Label(doubleXp.transform, "TimeBoostOffer", "Watch an ad for extra time").gameObject);
        Set(doubleXp, "xpBoostHierarchy", Label(doubleXp.transform, "XpBoostOffer", "Watch an ad for bonus XP").gameObject);

        var challenges = screens[PanelID.Challenges].AddComponent<UI_ChallengeMode>();
        // Two challenges, each requiring the car before it: C02 needs C00, and C03 needs C02. Both
        // have 45 s, with targets of 3000 and 6000.
        challenges.freeCars = new[]
        {
            Challenge(challenges.transform, "C02", "C00", 45f, 3000),
            Challenge(challenges.transform, "C03", "C02", 45f, 6000),
        };
        // Its back button, which the back key (Escape) clicks.
        var back = Label(challenges.transform, "BackButton", "Back").gameObject;
        back.AddComponent<Button>().onClick.AddListener(challenges.TrasitionToMenu);
        // AndroidBack sits on the same object as the Button whose click goes back to the menu.
        back.AddComponent<AndroidBack>();

        var levelUp = screens[PanelID.PlayerLevelUp];
        levelUp.AddComponent<UI_PlayerLevelUp>();
        // The level-up clip hands over to the unlock screen when a reward is waiting.
        levelUp.GetComponent<Animator>().AddEvent("On", 2f, "CheckUnlock");
        Label(levelUp.transform, "Title", "LEVEL UP!");
        Label(levelUp.transform, "PlayerLevel", "1", TextField.DataField.PlayerLevel);
        Label(levelUp.transform, "PrevPlayerLevel", "0", TextField.DataField.PrevPlayerLevel);

        Label(screens[PanelID.CarLevelUp].transform, "CarLevel", "", TextField.DataField.CarLevel);
        Label(screens[PanelID.CarLevelUp].transform, "PrevCarLevel", "", TextField.DataField.PrevCarLevel);
        Label(screens[PanelID.Loading].transform, "Loading", "", TextField.DataField.LoadingText);
        // The spinner turns at 180 about Vector3.back.
        var spinner = Ui("LoadingSpinner", screens[PanelID.Loading].transform).AddComponent<Rotator>();
        Set(spinner, "speed", 180f);
        Set(spinner, "vector", Vector3.back);
        Label(screens[PanelID.FTUE].transform, "Tutorial", "", TextField.DataField.TutorialText);
    }

    /// <summary>
    /// Builds one entry object per challenge car. The locked, unlocked and completed states are
    /// three labels that share the entry's name and differ only by text. A blank sprite named after
    /// the car is created for the unlock image.
    /// </summary>
    static UI_ChallengeMode.ChallengeCars Challenge(Transform parent, string car, string required, float time, int target)
    {
        var entry = Ui("Challenge_" + car, parent);
        return new UI_ChallengeMode.ChallengeCars
        {
            carCode = car,
            carRequired = required,
            timeLimitOverride = time,
            targetScore = target,
            unlockImage = new Sprite { name = "Unlock_" + car },
            unlockedState = Label(entry.transform, entry.name, "Unlocked").gameObject,
            completedState = Label(entry.transform, entry.name, "Completed").gameObject,
            lockedState = Label(entry.transform, entry.name, "Locked").gameObject,
        };
    }

    static GameObject BuildFreeCars(Transform canvas)
    {
        var go = Ui("FreeCars", canvas);
        var free = go.AddComponent<UI_FreeCars>();
        Label(go.transform, "AdsWatched", "", TextField.DataField.FreeCarAdsWatched);
        // Each pair holds a car code and the number of ads needed, here 3 and 6.
        var cars = new[] { ("C04", 3), ("C05", 6) };
        free.freeCars = new UI_FreeCars.FreeCarUi[cars.Length];
        for (int i = 0; i < cars.Length; i++)
        {
            var entry = Ui("FreeCar_" + cars[i].Item1, go.transform);
            // The available label is made first because the progress bar is placed inside it, so
            // the bar shows only with that state.
            var available = Label(entry.transform, entry.name, "Available").gameObject;
            free.freeCars[i] = new UI_FreeCars.FreeCarUi
            {
                carCode = cars[i].Item1,
                adsNeeded = cars[i].Item2,
                availableState = available,
                ownedState = Label(entry.transform, entry.name, "Owned").gameObject,
                lockedState = Label(entry.transform, entry.name, "Locked").gameObject,
                watchesRequiredText = new[] { Label(entry.transform, "AdsNeeded", "") },
                progressSlider = Bar(available.transform, "FreeCarProgress_" + cars[i].Item1),
            };
        }
        return go;
    }

    static void BuildNuf(Transform canvas, GameObject ftue)
    {
        // The HtrNuf component sits directly on the canvas, while its panels and gestures are
        // built under the FTUE screen, whose Animator it receives.
        var nuf = Ui("HtrNuf", canvas).AddComponent<HtrNuf>();
        Set(nuf, "panelAnim", ftue.GetComponent<Animator>());
        // The same three drift prompts appear twice. driftLengths below also has two entries.
        Set(nuf, "tutorialDriftPrompts", new[]
        {
            "HOLD TO DRIFT", "KEEP HOLDING", "RELEASE!",
            "HOLD TO DRIFT", "KEEP HOLDING", "RELEASE!",
        });
        Set(nuf, "tutorialTapPrompts", new[] { "TAP TO BOOST!" });
        Set(nuf, "tutorialFinalPrompts", new[] { "NOW DRIFT ON YOUR OWN!" });
        Set(nuf, "finishPromptDelay", 1f);
        // Three panels, named by casting index 0 to 2 to HtrNuf.Type, each with a Pointer child.
        var panels = new GameObject[3];
        for (int i = 0; i < panels.Length; i++)
        {
            panels[i] = Ui(((HtrNuf.Type)i) + "Nuf", ftue.transform);
            Ui("Pointer", panels[i].transform);
        }
        Set(nuf, "nufPanels", panels);
        var gestures = new GameObject[3];
        // The gesture index and this table go together: 0 is Tap, 1 is Hold and 2 is Release, and
        // each gesture object gets the matching AnimationField.
        AnimationField.DataField[] gestureFields = { AnimationField.DataField.GestureTap, AnimationField.DataField.GestureHold, AnimationField.DataField.GestureRelease };
        for (int i = 0; i < gestures.Length; i++)
        {
            gestures[i] = Ui(((HtrNuf.GestureType)i) + "Gesture", ftue.transform);
            gestures[i].AddComponent<Animator>();
            gestures[i].AddComponent<AnimationField>().type = gestureFields[i];
        }
        Set(nuf, "nufGesturePanels", gestures);
        // The hold ring goes under gestures[1], the object given GestureHold.
        Set(nuf, "holdGestureTrans", (RectTransform)Ui("HoldRing", gestures[1].transform).transform);
        Set(nuf, "driftLengths", new[] { 40f, 40f });
        Set(nuf, "inputDelay", 0.3f);
    }

    static void BuildPopups(Transform canvas)
    {
        var go = Ui("PopupWindow", canvas);
        var popup = go.AddComponent<PopupWindowUI>();
        // The window each popup id opens, with the texts it shows when the caller gives none.
        Window(go.transform, PopupWindowContainer.PopupIDs.Default, "", "", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.SingleOption, "", "", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.TapToContinue, "Level Up Your Profile", "Tap to continue", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.BoostEXP, "Gain XP", "", "Watch");
        Window(go.transform, PopupWindowContainer.PopupIDs.DoubleChestCoins, "Bonus XP", "", "Watch");
        Window(go.transform, PopupWindowContainer.PopupIDs.XpLootBox, "Loot Box!", "Level up to earn loot boxes", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.EightysChallange, "Car Unlocked!", "", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.MPUnlock, "Multiplayer Unlocked", "Race against other players", "OK");
        // Kept so a second listener can be added to this window's positive button once every
        // window has been built.
        var buy = Window(go.transform, PopupWindowContainer.PopupIDs.FirstPurchasePackage, "Starter Pack", "A car, a paint, a trail, 3 loot boxes and no ads", "Buy");
        Window(go.transform, PopupWindowContainer.PopupIDs.FppPurchased, "Thank You!", "Your starter pack is ready", "Open");
        Window(go.transform, PopupWindowContainer.PopupIDs.RateUsEnjoy, "Enjoying the game?", "", "Yes");
        Window(go.transform, PopupWindowContainer.PopupIDs.RateUsPrompt, "Rate Us", "Would you rate us in the store?", "Rate");
        Window(go.transform, PopupWindowContainer.PopupIDs.FTUE_Upgrade, "Upgrade Your Car", "Equip parts to boost your stats", "OK");
        Window(go.transform, PopupWindowContainer.PopupIDs.FTUE_Overview, "The Garage", "Pick a part to try it on", "OK");
        // The true argument includes inactive children. Each PositiveButton gets the popup's
        // PositiveButton, and every other button found here, the NegativeButtons, gets
        // NegativeButton.
        foreach (var button in go.GetComponentsInChildren<Button>(true))
        {
            if (button.name == "PositiveButton")
                button.onClick.AddListener(popup.PositiveButton);
            else
                button.onClick.AddListener(popup.NegativeButton);
        }
        // The Starter Pack's Buy also buys it, through the store screen's PurchaserNotifier.
        var notifier = UnityEngine.Object.FindObjectOfType<PurchaserNotifier>();
        var fppCode = UnityEngine.Object.FindObjectOfType<HtrStore>().fppCode;
        // UnityEvent calls listeners in the order they were added, so a Buy click runs
        // PositiveButton first and then the purchase.
        buy.onClick.AddListener(() => notifier.PurchaseProduct(fppCode));
    }

    /// <summary>
    /// Builds one window per popup id: a title, a message, a positive button with its label, and an
    /// image. Ids in PopupWindowUI.OneButtonWindows get no NegativeButton. The positive Button is
    /// returned so callers can add listeners.
    /// </summary>
    static Button Window(Transform parent, PopupWindowContainer.PopupIDs id, string title, string message, string button)
    {
        var go = Ui(id.ToString(), parent);
        var window = go.AddComponent<PopupWindowContainer>();
        window.id = id;
        window.title = Label(go.transform, "Title", title);
        window.message = Label(go.transform, "Message", message);
        var positive = Ui("PositiveButton", go.transform);
        var click = positive.AddComponent<Button>();
        window.positiveButtonLabel = Label(positive.transform, "Label", button);
        if (!PopupWindowUI.OneButtonWindows.Contains(id))
            Ui("NegativeButton", go.transform).AddComponent<Button>();
        window.image = Ui("Image", go.transform).AddComponent<Image>();
        return click;
    }

    // ---------------------------------------------------------------- after the assets are wired

    /// <summary>Design values that depend on what Prefabs wired: pools, props.</summary>
    static void AfterWire(HtrInventory inventory)
    {
        var level = UnityEngine.Object.FindObjectOfType<HtrLevel>();
        // A null pool table counts as empty. The count never drops below 1, so the highest allowed
        // index is at least 0.
        var pools = (HtrLevel.TrackPool[])Get(level, "trackPools") ?? new HtrLevel.TrackPool[0];
        int count = Math.Max(1, pools.Length);
        // Clamp works in place and returns the same array, and Set stores it back. For example,
        // with one pool {1,2} becomes {0,0}.
        Set(level, "trackPoolProgression", Clamp((int[])Get(level, "trackPoolProgression"), count));
        Set(level, "trackPoolProgressionFinalLoop", Clamp((int[])Get(level, "trackPoolProgressionFinalLoop"), count));
        // One set of challenge pools per challenge, unless the wiring gave them.
        var challenges = (HtrLevel.ChallengeMode[])Get(level, "challengePools") ?? new HtrLevel.ChallengeMode[0];
        int challengeCount = UnityEngine.Object.FindObjectOfType<UI_ChallengeMode>().freeCars.Length;
        if (challenges.Length < challengeCount)
            Array.Resize(ref challenges, challengeCount);
        for (int i = 0; i < challenges.Length; i++)
        {
            // An entry without pools of its own uses the main track pools.
            if (challenges[i].trackPools == null || challenges[i].trackPools.Length == 0)
                challenges[i].trackPools = pools;
            // An empty progression defaults to {1,2,2}. With two pools, the Clamp on the next line
            // turns it into {1,1,1}.
            if (challenges[i].challengeTrackPoolProgression == null || challenges[i].challengeTrackPoolProgression.Length == 0)
                challenges[i].challengeTrackPoolProgression = new[] { 1, 2, 2 };
            // The return value is not needed here, because Clamp changes the entry's array in
            // place. The cap uses this entry's own pool count.
            Clamp(challenges[i].challengeTrackPoolProgression, Math.Max(1, challenges[i].trackPools.Length));
        }
        Set(level, "challengePools", challenges);

        // A follow configuration needs a follow prop in every environment; without one, only spreads.
        var env = UnityEngine.Object.FindObjectOfType<HtrEnvironment>();
        // A single environment without follow props is enough to set the chance to -1. Only the
        // main environments are checked, not the challenge ones.
        foreach (var e in env.environments)
            if (e.propFollowPrefabs == null || e.propFollowPrefabs.Length == 0)
                Set(env, "propFollowConfigChance", -1f);
    }

    /// <summary>
    /// Caps each value at count - 1 and leaves lower values as they are. It changes the array it is
    /// given and returns that same array.
    /// </summary>
    static int[] Clamp(int[] values, int count)
    {
        for (int i = 0; i < values.Length; i++)
            values[i] = Math.Min(values[i], count - 1);
        return values;
    }

    // ---------------------------------------------------------------- helpers

    static GameObject Root(string name)
    {
        // The object is made with no parent and recorded in roots. This is the only helper that
        // records roots.
        var go = new GameObject(name);
        roots.Add(go);
        return go;
    }

    static GameObject Obj(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Passing false keeps the child's local position, rotation and scale rather than its world
        // values, so localPosition set later is relative to the parent.
        go.transform.SetParent(parent, false);
        return go;
    }

    static GameObject Ui(string name, Transform parent)
    {
        var go = new GameObject(name);
        // Adding a RectTransform replaces the object's Transform, which is why later casts of
        // these transforms to RectTransform succeed. A null parent leaves the object at the top
        // level, and it is not added to roots.
        go.AddComponent<RectTransform>();
        if (parent)
            go.transform.SetParent(parent, false);
        return go;
    }

    /// <summary>A text, hooked to a data field when one is given.</summary>
    static Text Label(Transform parent, string name, string text, TextField.DataField? field = null)
    {
        var go = Ui(name, parent);
        var label = go.AddComponent<Text>();
        label.text = text;
        // Without a field, the label keeps its fixed text, and no TextField is added.
        if (field.HasValue)
            go.AddComponent<TextField>().type = field.Value;
        return label;
    }

    static Slider Bar(Transform parent, string name)
    {
        // Returns the Slider itself, not its object.
        return Ui(name, parent).AddComponent<Slider>();
    }

    /// <summary>An object the switch turns on and off, the switch on its parent.</summary>
    static GameObject Switch(Transform parent, string name, EnableSwitch.DataField field)
    {
        // The EnableSwitch sits on the holder, named after the object plus "Switch", and lists
        // only the inner object to enable. Its other arrays are empty rather than null.
        var holder = Ui(name + "Switch", parent);
        var go = Ui(name, holder.transform);
        var s = holder.AddComponent<EnableSwitch>();
        s.type = field;
        s.enabledStateObjects = new[] { go };
        s.enabledStateComponents = new Behaviour[0];
        s.disabledStateObjects = new GameObject[0];
        return go;
    }

    static TextAsset DataFile(string file)
    {
        // The file is looked for in a Data folder under the application's base directory. A
        // missing file gives null, not an exception. The asset's name drops the extension, so
        // localisation.csv becomes "localisation".
        string path = Path.Combine(AppContext.BaseDirectory, "Data", file);
        return File.Exists(path) ? new TextAsset(File.ReadAllText(path)) { name = Path.GetFileNameWithoutExtension(file) } : null;
    }

    static string Cap(string s)
    {
        // Needs a non-empty string, since s[0] is read. The only callers pass "speed", "time" and
        // "flair".
        return char.ToUpperInvariant(s[0]) + s.Substring(1);
    }

    static FieldInfo Field(object target, string name)
    {
        // The search climbs from the object's type through its base types, using DeclaredOnly at
        // each level, because GetField on a derived type does not return a base class's private
        // fields. The nearest declaration wins.
        for (var t = target.GetType(); t != null; t = t.BaseType)
        {
            var f = t.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
            if (f != null)
                return f;
        }
        // A misspelt or missing field name stops the build here, with the type and field named in
        // the exception.
        throw new MissingFieldException(target.GetType().Name, name);
    }

    /// <summary>What the inspector does for a serialized field.</summary>
    public static void Set(object target, string name, object value)
    {
        // The value must be assignable to the field's type. FieldInfo.SetValue throws an
        // ArgumentException otherwise.
        Field(target, name).SetValue(target, value);
    }

    internal static object Get(object target, string name)
    {
        // Returns the field's current value as an object, so callers cast it. Arrays come back as
        // the same instance, which Clamp then changes in place.
        return Field(target, name).GetValue(target);
    }
}

/// <summary>
/// Turns off the screens that start switched on only so they wake with the scene, as the scene's
/// start state has just the main menu showing.
/// </summary>
public class SceneStartup : MonoBehaviour
{
    /// <summary>
    /// Filled by Build with every screen except the main menu and the HUD, plus the FreeCars
    /// object.
    /// </summary>
    public GameObject[] startOff;

    void Awake()
    {
        foreach (var go in startOff)
            go.SetActive(false);
    }
}

/// <summary>
/// Passes the completion banner's clip events (its Animator enters the clip whenever the banner
/// shows) on to the HUD: clip events are sent only to the Animator's own object.
/// </summary>
public class CompletionBonusClip : MonoBehaviour
{
    /// <summary>
    /// Used in BuildHud both as the banner Animator's default state and as the clip the two events
    /// are attached to.
    /// </summary>
    public const string State = "Show";
    /// <summary>
    /// Set by BuildHud. Both relays below call through it.
    /// </summary>
    public UI_HUD hud;

    /// <summary>
    /// Called by name from the clip event at 1 s, and passes it on to the HUD.
    /// </summary>
    void MultScore()
    {
        hud.MultScore();
    }

    /// <summary>
    /// Called by name from the clip event at 2.5 s, after MultScore, and passes it on to the HUD.
    /// </summary>
    void TriggerEor()
    {
        hud.TriggerEor();
    }
}
