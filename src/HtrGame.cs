/*
 * Central game controller that moves play between the main menu, garage, an active round and end
 * of round, and holds the inspector tuning values plus static round state that other code reads.
 * Persistent player values such as high score, level, XP, mute and onboarding flags live in
 * PlayerPrefs behind static properties, and some of their setters also update UI text or the audio
 * mixer. ReadPlayerData must run before CurrentXpToLevel, LevelProgress, CheckLevelUp or
 * GetXpReward, because those read the lists it builds. A round begins with TransitionToGame, which
 * calls StartRound and so RestartRound(true); retries call RestartRound(false), and Eor closes the
 * round.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics.Experimental;
using UnityEngine.SceneManagement;
using UnityEngine.Audio;
using UnityEngine.UI;

/// <summary>
/// Reached elsewhere through the static Inst from MonoSingleton; TimeLimit and the S_Mute setter
/// dereference Inst, so they need the scene instance to exist.
/// </summary>
public class HtrGame : MonoSingleton<HtrGame>
{
    [Header("Design")]
    public Sprite[] rarityChips;
    public Color[] rarityColours;
    public Color noRarityColour;

    /// <summary>
    /// Has a private setter, so only the transition and round methods below change it.
    /// </summary>
    public static HtrGame.State CurrentState { get; private set; }
    public static bool Transitioning { get; private set; }
    public static HtrPlayer Player { get; private set; }
    /// <summary>
    /// Stays null until the first RestartRound; callers can add objects, and each RestartRound
    /// destroys every entry and swaps in a fresh list.
    /// </summary>
    public static List<GameObject> DestroyOnReset { get; private set; }
    public static GameObject SpeedLines { get; set; }
    public static int LastRating { get; set; }
    public static int ComboLength { get; set; }
    public static int MaxCombo { get; set; }
    public static bool Paused { get; set; }
    public static bool InMultiplayer { get; set; }
    public static bool InLocalChallenge { get; set; }
    public static int CurrentXpToLevel
    {
        get
        {
            // The index is clamped to the last entry, so levels beyond the table reuse the final
            // requirement; with 31 entries and S_Level 40, index 30 is read.
            return xpToLevel[Mathf.Min(S_Level, xpToLevel.Count - 1)];
        }
    }
    public static float LevelProgress
    {
        get
        {
            // The float cast avoids integer division: 150 XP against a requirement of 600 gives
            // 0.25 rather than 0.
            return (float)S_Xp / CurrentXpToLevel;
        }
    }
    public static bool PauseCooldown { get; set; }
    public static float TimeLimit
    {
        get
        {
            // Challenge rounds use the override from the freeCars entry selected by
            // curChallengeMode; other rounds add the remote base to both extras, so 60 + 5 + 10
            // gives 75.
            if (Inst.challengeMode)
            {
                return UI_ChallengeMode.Inst.freeCars[Inst.curChallengeMode].timeLimitOverride;
            }
            else
            {
                return RemoteSync.BaseTimeLimit + HtrInventory.ExtraTime + UI_DoubleXP.ExtraTime;
            }
        }
    }
    public static bool PlayedOneRound { get; private set; }
    public static int S_HighScore
    {
        get => PlayerPrefs.GetInt("S_HighScore", 0);
        set => PlayerPrefs.SetInt("S_HighScore", value);
    }
    public static int S_Level
    {
        // Falls back to 1 when nothing is stored, which lines up with the placeholder at index 0
        // of xpToLevel.
        get => PlayerPrefs.GetInt("S_Level", 1);
        set
        {
            PlayerPrefs.SetInt("S_Level", value);
            // Setting level 5 shows 5 in the current-level field and 4 in the previous-level
            // field.
            TextField.DataField.PlayerLevel.UpdateUiElement(value.ToString());
            TextField.DataField.PrevPlayerLevel.UpdateUiElement((value - 1).ToString());
        }
    }
    public static int S_Xp
    {
        get => PlayerPrefs.GetInt("S_Xp", 0);
        set => PlayerPrefs.SetInt("S_Xp", value);
    }
    public static bool S_Mute
    {
        // The stored value 1 reads as true and is also the default when no key exists.
        get => PlayerPrefs.GetInt("S_Mute", 1) == 1 ? true : false;
        set
        {
            PlayerPrefs.SetInt("S_Mute", value ? 1 : 0);
            // True writes 0 to the mixer's MASTER parameter and false writes -80, so the stored
            // flag takes effect on the mixer immediately.
            Inst.audioMixer.SetFloat("MASTER", value ? 0 : -80);
        }
    }
    public static bool S_LocalChallengeCompleted
    {
        get => PlayerPrefs.GetInt("S_LocalChallengeCompleted", 0) == 1 ? true : false;
        set => PlayerPrefs.SetInt("S_LocalChallengeCompleted", value ? 1 : 0);
    }
    public static bool S_PremissionsGranted
    {
        get => PlayerPrefs.GetInt("S_PremissionsGranted", 0) == 1 ? true : false;
        set => PlayerPrefs.SetInt("S_PremissionsGranted", value ? 1 : 0);
    }

    /// <summary>
    /// Created lazily in TransitionToMainMenu; Unity's bool conversion is false for a destroyed
    /// object, so a reference left over after a scene reload gets replaced.
    /// </summary>
    public static HtrSkybox Skybox = null;

    [SerializeField, Header("Skybox")] private GameObject skyboxPrefab;

    [Header("Difficulty")]
    public float accelleration;
    public float maxTopSpeed;
    public float[] speedIncreasePerDifficulty;
    public float tapCooldown;
    public float minTriggerSize;

    [Header("Scoring")]
    public float scorePerDrift;
    public int tapScore;
    public float completionScoreMultiplier;

    [Header("Combos")]
    public int maxCombo;
    public int boostTurns;
    public int comboScoreMultiplier;

    [Header("Visual")]
    public float maxSteeringAngle;
    public GameObject explosionPfx;
    public GameObject deathLine;
    [Range(0, 1), Tooltip("Higher is less smoothing")]
    public float turnSmoothing;
    public float speedLinesSpeedMultiplier;
    public float jumpGravity;
    public float jumpRotationAmount;
    public float maxTiltAngle;
    public float maxTiltDelta;
    public Vector3 carOffset;
    
    [Header("Effects")]
    public GameObject[] driftEndBurstPfx;
    public GameObject[] tapBurstPfx;
    public GameObject jumpLandingPfx;
    public string[] driftEndAnimNameLeft;
    public string[] driftEndAnimNameRight;
    public float[] driftEndShakeMagnitudes;
    public float[] driftEndShakeDurations;
    public GameObject speedLinesVfx;
    public GameObject driftLinePrefab;
    public GameObject followEffectsPrefab;
    public float driftLineHeight;
    public float tapSectionSuccessExtraSpeed;
    public float tapSectionSuccessSpeedDuration;
    public AnimationCurve tapSectionSuccessSpeedCurve;
    public float followEffectTapDuration;
    public float trailDestroyDelay;

    [Header("Drifting")]
    public float maxDriftAngle;
    public float overDriftAngle;
    [Tooltip("Drift angle at which skid trails start")]
    public float driftSkidAngle;

    [Header("Crashing")]
    [Tooltip("Maximum upward force applied")]
    public float crashMaxForceY;
    [Tooltip("Minimum upward force applied")]
    public float crashMinForceY;
    [Tooltip("Maximum sideways force applied")]
    public float crashMaxForceX;
    [Tooltip("Minimum sideways force applied")]
    public float crashMinForceX;
    [Tooltip("Maximum angular velocity applied")]
    public float crashMaxAngularVelocity;

    [Header("Audio")]
    public float maxCarLoopPitch;
    public AudioMixer audioMixer;

    #region internals

    /// <summary>
    /// Built by ReadPlayerData with a 0 at index 0, so the entry at a given index is the XP needed
    /// while at that level.
    /// </summary>
    private static List<int> xpToLevel;
    /// <summary>
    /// Parallel to ratingXpRewards: the reward at an index belongs to the score threshold at that
    /// same index.
    /// </summary>
    private static List<int> ratingScores;
    private static List<int> ratingXpRewards;

    /// <summary>
    /// Static, so it survives the scene reload done by Reset; Start reads it once and clears it.
    /// </summary>
    public static bool straightToGarage;
    private static int currentCar;
    private int turnCoins;

    private IEnumerator deathTimeoutIe;
    /// <summary>
    /// Holds the running HUD countdown so CancelCountdown can stop that exact coroutine.
    /// </summary>
    private IEnumerator countDownIe;

    [HideInInspector] public bool challengeMode;
    [HideInInspector] public int curChallengeMode;

    public float goodPingResetTime = 3.0f;

    public conState con;
    public bool watchingAd;

    private float time;
    public Action death;
    public bool adFailed;
    public float countdownTime;

    #endregion

    #region unity del

    private void Awake()
    {
        Application.targetFrameRate = 9999999;
    }

    private void Start()
    {
        // Assigning the property to itself runs the setter, pushing the stored mute state into the
        // mixer at startup.
        S_Mute = S_Mute;

        // When the tutorial is skipped, the listed onboarding steps are marked complete so none of
        // those flows appear.
        if (!TutorialManager.ShowTutorial())
        {
            HtrNuf.S_NufCompleted = true;
            UI_EOR.S_XpNufCompleted = true;
            UI_EOR.S_XpLootBoxCompleted = true;
            UI_EOR.S_LevelUpNufCompleted = true;
            UI_EOR.S_GarageNufCompleted = true;
            UI_Garage.S_GarageNufShown = true;
        }

        // Low end device check for VFX
        LowEndDevice.Inst.CheckLowEnd();

        // A garage request set before a reload opens the garage instead of the menu, and clearing
        // it sends the next start back to the menu.
        if (straightToGarage)
        {
            TransitionToGarage();
            straightToGarage = false;
        }
        else
        {
            TransitionToMainMenu();
            // Pending boxes open only once remote data has synced.
            if (HtrGatcha.PendingBoxes && RemoteSync.Synced)
            {
                HtrGatcha.Inst.OpenBoxes();
            }
        }

        TextField.InitValues();

        InMultiplayer = false;
        InLocalChallenge = false;
        StartCoroutine(CheckPermissions());
    }

    private IEnumerator CheckPermissions()
    {
        // Waits one frame before the permission check.
        yield return null;
        Debug.Log("Checking permissions...");
        bool hasPermission = NoodlePermissionGranter.CheckPermission(NoodlePermissionGranter.NoodleAndroidPermission.WriteExternalStorage);
        Debug.Log("WRITE_EXTERNAL_STORAGE already granted: " + hasPermission);
        if (hasPermission)
        {
            S_PremissionsGranted = true;
        }
        // The player is asked only when permission is not yet recorded and a round has finished in
        // this app session, because Eor sets PlayedOneRound and statics persist across scene
        // reloads.
        if (S_PremissionsGranted == false && HtrGame.PlayedOneRound == true)
        {
            NoodlePermissionGranter.PermissionRequestCallback = (granted) =>
            {
                if (granted)
                {
                    S_PremissionsGranted = true;
                }
            };
            PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(_title: "Permission Required",
                                                                                _image: null,
                                                                                _msg: "So that Drift IT! can save your player data we need to request access to your storage",
                                                                                _posButtonName: "OK",
                                                                                _windowId: PopupWindowContainer.PopupIDs.SingleOption,
                                                                                _posAction: () => { NoodlePermissionGranter.GrantPermission(NoodlePermissionGranter.NoodleAndroidPermission.WriteExternalStorage); },
                                                                                _negAction: null));

            // Polls every half second until the grant callback sets the flag; the coroutine ends
            // early only if this object is destroyed.
            while (!S_PremissionsGranted)
            {
                yield return new WaitForSeconds(0.5f);
            }
        }
    }
    /// <summary>
    /// Same handling as the callback lambda assigned in CheckPermissions.
    /// </summary>
    private void PermissionCallback(bool granted)
    {
        if (granted)
        {
            S_PremissionsGranted = true;
        }
    }
    #endregion

    #region public methods

    public void ToggleMute()
    {
        S_Mute = !S_Mute;
    }

    /// <summary>
    /// Replaces all three lists and the slot probabilities on each call, so the input must hold the
    /// whole table.
    /// </summary>
    public static void ReadPlayerData(string playerStatList)
    {
        xpToLevel = new List<int>();
        ratingScores = new List<int>();
        ratingXpRewards = new List<int>();
        HtrGatcha.SlotProbabilities = new List<float>();

        xpToLevel.Add(0);

        // Records are split on '-', so values cannot carry a minus sign; the first record is
        // skipped, and each later record needs at least seven comma fields or indexing throws.
        var stats = playerStatList.Trim().Trim('-').Split('-');
        for (int i = 1; i < stats.Length; i++)
        {
            var stat = stats[i].Trim().Split(',');
            // Tracing "-h-1,100,A,500,20,,0.5-" gives records "h" and "1,100,A,500,20,,0.5"; the
            // second adds 100 to xpToLevel, 500 and 20 to the rating lists, and 0.5 to the slot
            // probabilities.
            xpToLevel.Add(int.Parse(stat[1]));
            // A non-empty third field gates fields three and four, so rows without it add no
            // rating threshold.
            if (!String.IsNullOrEmpty(stat[2]))
            {
                ratingScores.Add(int.Parse(stat[3]));
                ratingXpRewards.Add(int.Parse(stat[4]));
            }
            if (!String.IsNullOrEmpty(stat[6]))
            {
                HtrGatcha.SlotProbabilities.Add(float.Parse(stat[6]));
            }
        }
    }

    /// <summary>
    /// With useChallengeCar true the current Player is kept and no respawn happens, so a Player
    /// must already exist.
    /// </summary>
    public void TransitionToMainMenu(bool useChallengeCar = false)
    {
        if (useChallengeCar == false)
        {
            // Runs before SpawnPlayer, which instantiates HtrInventory.S_SelectedCar.Prefab.
            HtrInventory.Inst.RevertToEquippedCar();
        }

        CurrentState = State.MainMenu;

        if (useChallengeCar == false)
        {
            SpawnPlayer();
        }

        HtrCamera.Inst.SetGaragePosition();

        Player.MaxOutSpeed();
        Player.Reset(true);
        HtrPlayer.ResetCrashFlags();

        UI_HUD.Inst.ResetTimer();
        HtrInventory.Inst.SetInventoryAttributes( true );
        HtrLevel.Inst.Reset(true, 0, false);
        HtrEnvironment.Inst.Reset(0);
        if (HtrDebug.Inst.disableSkybox == false)
        {
            // The null-like check also catches a skybox destroyed by a scene reload.
            if (Skybox == false)
            {
                Skybox = Instantiate(skyboxPrefab, null).transform.GetComponent<HtrSkybox>();
            }
            Skybox.transform.position = Player.transform.position;
        }
        Garage.Inst.garageAnim.gameObject.SetActive( false );
        Garage.Inst.garageCameraAnim.gameObject.SetActive( false );
        UI_Garage.Inst.UpdateNewNotificationIcons();
        AudioController.Stop("Music_Game");
        AudioController.UnpauseCategory("Music_Menu", 0f);
        AudioController.Stop("Score_Tick_Final_Loop");
        AudioController.Stop("Score_Tick_Loop");
        GC.Collect();
    }

    /// <summary>
    /// Spawning under the garage car parent skips the carOffset placement in SpawnPlayer.
    /// </summary>
    public void TransitionToGarage()
    {
        SpawnPlayer(Garage.Inst.carParent);
        HtrCamera.Inst.SetGaragePosition();
        Garage.Inst.garageAnim.gameObject.SetActive( true );
        Garage.Inst.garageCameraAnim.gameObject.SetActive( true );
        UI_Garage.Inst.Init();

        CurrentState = State.Garage;
        AudioController.Stop("Music_Game");
        AudioController.UnpauseCategory("Music_Menu", 0f);
        if (HtrGatcha.PendingBoxes && RemoteSync.Synced)
        {
            HtrGatcha.Inst.OpenBoxes();
        }

        GC.Collect();
    }

    public void TransitionToGame(bool showIntroAnim)
    {
        AudioController.PauseCategory("Music_Menu", 0.5f);
        AudioController.Play("Music_Game");

        // Set before StartRound, which clears it once the first round is set up.
        Transitioning = true;
        CurrentState = State.Game;

        UI_HUD.Inst.ResetTimer();
        UI_HUD.Inst.timerBonusEndPfx.SetActive(false);
        UI_HUD.Inst.timerEndPfx.SetActive(false);
        // Resets the level with 1 and the challenge flag; RestartRound(true) then skips its own
        // level reset.
        HtrLevel.Inst.Reset(true, 1, challengeMode);
        Player.ResetPosition(true, showIntroAnim);
        AudioController.Play("Game_Intro");
        Garage.Inst.garageCameraAnim.gameObject.SetActive( false );

        StartRound();

        // Turns off every active panel except the HUD.
        foreach (var panel in PanelManager.PanelLookup.Values)
        {
            if (panel.gameObject.activeSelf && panel.id != PanelID.HUD)
            {
                panel.Transition("Off");
            }
        }
        HtrCamera.Inst.GameTransition(showIntroAnim);

        if (HtrDebug.Inst.disableHud == false)
        {
            UI_HUD.Inst.InitCombo();
            // The enumerator is stored as it starts so CancelCountdown can stop it later.
            StartCoroutine(countDownIe = UI_HUD.Inst.CountDown());
        }
        else
        {
            HtrDebug.Inst.popupText.SetActive(false);
        }

        // Multiplayer rounds skip the environment transition here and the environment reset in
        // RestartRound.
        if (InMultiplayer == false)
        {
            HtrEnvironment.Inst.Transition(1);
        }

        TextField.DataField.TimeLimit.UpdateUiElement(TimeLimit.ToString());
        TextField.DataField.ExtraTIme.UpdateUiElement(RemoteSync.RewardedAdExtraTime.ToString());
        PanelManager.Instance.Transition(PanelID.MainMenu, "Off");
    }

    /// <summary>
    /// Does a full menu reset first, then starts a round without the intro animation.
    /// </summary>
    public void RestartGame()
    {
        TransitionToMainMenu();
        HtrCamera.Inst.EnableLocalChallengeEffects(false);
        TransitionToGame(false);
    }

    public void CancelCountdown()
    {
        StopCoroutine(countDownIe);
    }

    public void SpawnPlayer(Transform parent = null)
    {
        // Unity's Destroy is deferred to the end of the frame, so the old car lingers briefly
        // after Player is reassigned.
        if (Player)
        {
            Destroy(Player.gameObject);
        }

        if (parent)
        {
            Player = Instantiate(HtrInventory.S_SelectedCar.Prefab, parent).GetComponent<HtrPlayer>();
        }
        else
        {
            Player = Instantiate(HtrInventory.S_SelectedCar.Prefab, HtrLevel.Inst.transform.position, Quaternion.identity).GetComponent<HtrPlayer>();
        }
        HtrInventory.Inst.UpdateCar();
        Player.SetTrailEnabled(false);

        if (parent == false)
        {
            // Unparented spawns place the drift transform at this object's position plus
            // carOffset.
            Player.driftTransform.position = transform.position + carOffset;
        }
    }

    public void StartRound()
    {
        RestartRound(true);
        Transitioning = false;
    }

    public void RestartRound()
    {
        RestartRound(false);
    }

    public void RestartRound(bool firstRound)
    {
        // Putting the state back to Game also reopens the guard in Eor for the new round.
        CurrentState = State.Game;

        if (DestroyOnReset != null)
        {
            for (int i = 0; i < DestroyOnReset.Count; i++)
            {
                Destroy(DestroyOnReset[i]);
            }
        }
        DestroyOnReset = new List<GameObject>();

        LastRating = -1;
        // The combo starts at the inventory score multiplier truncated to an int, so 1.5 gives 1.
        ComboLength = (int)HtrInventory.ScoreMultiplier;
        MaxCombo = 1;
        GC.Collect();

        UI_HUD.Inst.ResetScore();
        UI_HUD.Inst.InitCombo();
        if (InMultiplayer == false)
        {
            HtrEnvironment.Inst.Reset(1);
        }
        HtrNuf.Inst.Restart();

        if (SpeedLines)
        {
            Destroy(SpeedLines);
        }

        HtrCamera.Inst.Reset();
        if (!Player)
        {
            SpawnPlayer();
        }
        // A first round resets the player with false and maxes its speed; later rounds reset with
        // true and also reset the level with 0.
        Player.Reset(!firstRound);
        if (!firstRound)
        {
            HtrLevel.Inst.Reset(true, 0, challengeMode);
        }
        else
        {
            Player.MaxOutSpeed();
        }
        HtrControls.Inst.Reset();
        if (HtrDebug.Inst.disableSkybox == false)
        {
            // Assumes the skybox already exists, which TransitionToMainMenu guarantees when the
            // skybox is enabled.
            Skybox.transform.position = Player.transform.position;
        }
        StartCoroutine(CustUtils.NextFrame(ResetRestartTimeout));

        // Records the round start as the last garage interstitial time.
        AdHandler.S_LastGarageInterstitial = System.DateTime.Now;

        for (int i = 0; i < 8; i++)
        {
            System.GC.Collect();
        }

        AnalyticsEvent.GameStart();
        AnalyticsEvent.LevelStart("track");
    }

    public void Eor()
    {
        Eor(false);
    }

    public void Eor(bool win)
    {
        // These two lines run on every call, but the UI and state change below happen once per
        // round because of the Eor check.
        PlayedOneRound = true;
        AnalyticsEvent.GameOver();
        if (CurrentState != State.Eor)
        {
            // A win hands off to the HUD win sequence; a loss opens the end-of-round screen.
            if (win)
            {
                UI_HUD.Inst.TriggerWin();
            }
            else
            {
                UI_EOR.Inst.BeginEOR();
            }
            CurrentState = State.Eor;
            AudioController.Stop("Score_Tick_Final_Loop");
            AudioController.Stop("Score_Tick_Loop");
        }
    }

    public void StartRestartTimeout()
    {
        HtrControls.Inst.EnableTapToReplay();
    }

    public void ResetRestartTimeout()
    {
        if (deathTimeoutIe != null)
        {
            StopCoroutine(deathTimeoutIe);
        }
    }

    public bool CheckLevelUp(bool force = false)
    {
        if (force)
        {
            // Forcing adds a full level's worth of XP, so the check below always passes.
            S_Xp += CurrentXpToLevel;
        }

        bool leveledUp = S_Xp >= CurrentXpToLevel;

        if (leveledUp)
        {
            // Subtracts the old level's requirement before the level increases: at 750 XP against
            // 600, XP becomes 150 and the level rises by one. At most one level is gained per
            // call.
            S_Xp -= CurrentXpToLevel;

            S_Level++;

            AudioController.Play("UI_PlayerLevelUp");
            // The level-up panel opens only when UI_Unlock reports a reward for the new level.
            if (UI_Unlock.Inst.CheckReward())
            {
                PanelManager.Instance.Transition(PanelID.PlayerLevelUp, "On");
                UI_Unlock.Inst.InitUnlock();
            }

            VOHandler.Inst.TriggerVO("VO_PlayerLevelup");
        }

        return leveledUp;
    }

    public int GetXpReward()
    {
        // Returns the reward of the first threshold above the score: with thresholds 1000 and 5000
        // and rewards 10 and 50, a score of 800 gets 10, 3000 gets 50, and 6000 falls through to
        // the last reward, 50.
        for (int i = 0; i < ratingScores.Count; i++)
        {
            if(UI_HUD.Score < ratingScores[i])
            {
                return ratingXpRewards[i];
            }
        }

        return ratingXpRewards.Last();
    }

    static Action lf;

    public void Reset()
    {
        // Clears the status animation and stops the score loops before reloading.
        AnimationField.DataField.Status.UpdateUiElement(null);
        AudioController.Stop("Score_Tick_Final_Loop");
        AudioController.Stop("Score_Tick_Loop");
        PanelManager.Instance.TurnOnScreenImmediately(PanelID.Loading);
        TextField.DataField.LoadingText.UpdateUiElement("Loading...");
        // The reload goes through CustUtils.NextFrame after the loading panel has been turned on.
        StartCoroutine(CustUtils.NextFrame(() => SceneManager.LoadScene(SceneManager.GetActiveScene().name)));
    }

    #endregion

    public void OnApplicationPause(bool pause)
    {
        // Trigger popup element if player exits game app.
        if (pause && CurrentState == State.Game && HtrPlayer.Crashed == false && AdHandler.AdActive == false && HtrNuf.S_NufCompleted == true)
        {
            PanelManager.Instance.Transition(PanelID.Pause, "On");
            Paused = true;
            AudioController.Stop("Score_Tick_Final_Loop");
            AudioController.Stop("Score_Tick_Loop");
        }
    }
    
    public void SetChallengeMode(int lev)
    {
        // TimeLimit and the level resets read these values.
        curChallengeMode = lev;
        challengeMode = true;
    }

    #region types

    public enum State
    {
        MainMenu,
        Garage,
        Game,
        Eor,
        Trailer
    }

    public enum conState
    {
        nothing,
        begin,
        watching,
        countdown,
        exit
    }

    #endregion
}
