/*
 * Runs the end-of-round screen. BeginEOR adds the boosted experience reward to the player and the
 * selected car up front, spawns a display copy of the equipped car, and starts the EorCr
 * coroutine. EorCr animates the player bar, works through each level-up and the one-time tutorial
 * prompts, then sets Finished. The paused and skip flags are shared between that coroutine and the
 * button handlers. A watched ad adds the score again and restarts the coroutine in bonus mode.
 * RestartGame, Reset and TransitionToGarage act only once Finished is set and nothing else holds
 * them back.
 */
using System;
using System.Collections;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class UI_EOR : MonoBehaviour
{
    /// <summary>
    /// Set in Awake, so it refers to the most recently awakened instance.
    /// </summary>
    public static UI_EOR Inst { get; private set; }

    /// <summary>
    /// False from the start of EorCr until its last steps, and the exit buttons wait on it.
    /// </summary>
    public static bool Finished { get; private set; }

    /// <summary>
    /// Persisted in PlayerPrefs as 1 or 0 and read as false when the key is absent, like the other
    /// tutorial flags below.
    /// </summary>
    public static bool S_XpNufCompleted
    {
        get { return PlayerPrefs.GetInt("S_XpNufCompleted", 0) == 1; }
        set { PlayerPrefs.SetInt("S_XpNufCompleted", value ? 1 : 0); }
    }

    public float eorTriggerDelay;

    [SerializeField] private Transform carLocator;
    [SerializeField] private float eorStartDelay;
    [SerializeField] private float eorInterval;
    [SerializeField] private float scoreTickUpTime;
    /// <summary>
    /// Seconds for a full bar, scaled by the fraction being filled; with a value of 2, filling 0.3
    /// of the bar takes 0.6 seconds.
    /// </summary>
    [SerializeField] private float barTickUpTime;

    [SerializeField] private Animator panelAnim;
    [SerializeField] private Animator highScoreAnim;

    [SerializeField] private Slider playerXpSlider;
    [SerializeField] private Animator playerXPAnim;

    [SerializeField] private Slider carXpSlider;
    [SerializeField] private Animator carXPAnim;

    /// <summary>
    /// Maps raw level progress to the value shown on both sliders.
    /// </summary>
    [SerializeField] private AnimationCurve xpFillWeight;

    [SerializeField] private GameObject doubleScoreButtonHierarchy;
    [SerializeField] private GameObject doubleScoreClaimedHierarchy;
    [SerializeField] private GameObject xpMultHierarchy;

    [SerializeField] private Transform garageButton;

    [SerializeField] private Text multText;

    [SerializeField] private Transform crateContainerTrans;

    public GameObject garageNotification;

    [SerializeField] private GameObject[] challangeModeDisable;
    [SerializeField] private GameObject challengeModeFailed;
    [SerializeField] private GameObject challengeModeSuccess;
    
    /// <summary>
    /// Holds the running EorCr so AdWatchAccept can stop that exact coroutine.
    /// </summary>
    private IEnumerator eorIe;

    private int initPlayerXp;
    private int initCarXp;
    private int bonusXp;

    /// <summary>
    /// Blocks RestartGame, Reset and TransitionToGarage while level-up panels are open and until
    /// the garage tutorial is done.
    /// </summary>
    private bool lockButtons;
    private bool input;
    private GameObject carGO;
    /// <summary>
    /// Passed to the bar timer loops as their pause condition; set by the ad offer.
    /// </summary>
    private bool paused;
    /// <summary>
    /// Set by the first RestartGame tap before Finished, and passed to the delays and timer loops
    /// as a condition.
    /// </summary>
    private bool skip;
    /// <summary>
    /// Lets RestartGame hold back skipping until the loot-box tutorial that follows a level-up has
    /// been seen.
    /// </summary>
    private bool leveledUp;

    /// <summary>
    /// Set by the car-unlock popup's callback to release EorCr's wait loop.
    /// </summary>
    private bool challangeReward;

    public static bool S_LevelUpNufCompleted
    {
        get { return PlayerPrefs.GetInt("S_LevelUpNufCompleted", 0) == 1; }
        set { PlayerPrefs.SetInt("S_LevelUpNufCompleted", value ? 1 : 0); }
    }

    public static bool S_GarageNufCompleted
    {
        get { return PlayerPrefs.GetInt("S_GarageNufCompleted", 0) == 1; }
        set { PlayerPrefs.SetInt("S_GarageNufCompleted", value ? 1 : 0); }
    }

    public static bool S_XpLootBoxCompleted
    {
        get { return PlayerPrefs.GetInt("S_XpLootBoxCompleted", 0) == 1; }
        set { PlayerPrefs.SetInt("S_XpLootBoxCompleted", value ? 1 : 0); }
    }

    private void Awake()
    {
        Inst = this;
    }

    /// <summary>
    /// Clears the flags from the previous round first, because EorCr and RestartGame read them.
    /// </summary>
    public void BeginEOR()
    {
        paused = false;
        leveledUp = false;
        skip = false;
        PanelManager.Instance.SwitchToScreen(PanelID.HUD, PanelID.EOR);
        Leaderboards.Inst.PostScore(UI_HUD.Score);

        // The ad multiplier is doubled when the score multiplier was bought; with a multiplier of
        // 2 that gives 4, and a base reward of 150 becomes 600.
        float upgradeBoost = UI_DoubleXP.XpMultiplier * (HtrStore.S_ScoreMultiplierBought ? 2 : 1);
        int xpReward = (int)(HtrGame.Inst.GetXpReward() * upgradeBoost);
        // The slider is set from the progress before the reward is added, so the bar later
        // animates from the old fill to the new one.
        playerXpSlider.value = xpFillWeight.Evaluate(HtrGame.LevelProgress);
        initPlayerXp = HtrGame.S_Xp;
        // Before any box is unlocked, the player gain is capped at what remains to the next level,
        // so at most one level-up can happen. After that the whole boosted reward is added.
        HtrGame.S_Xp += HtrGatcha.S_BoxesUnlocked == 0 ? Mathf.Min(xpReward, HtrGame.CurrentXpToLevel) : xpReward;

        // The same is done for the selected car: its bar is taken before its experience changes.
        carXpSlider.value = xpFillWeight.Evaluate(HtrInventory.S_SelectedCar.LevelProgress);
        initCarXp = HtrInventory.S_SelectedCar.S_Xp;
        // The car receives the same boosted reward.
        HtrInventory.S_SelectedCar.S_Xp += xpReward;

        SpawnCar();

        doubleScoreClaimedHierarchy.SetActive(false);
        doubleScoreButtonHierarchy.SetActive(true);

        // Kept in eorIe so the ad flow can stop and replace it.
        StartCoroutine(eorIe = EorCr());

        VOHandler.Inst.TriggerVO("VO_GameOver");

        // Shows the boost value, with its hierarchy visible only when the boost is above 1.
        multText.text = upgradeBoost.ToString();
        xpMultHierarchy.SetActive(upgradeBoost > 1);

        // The crate container is reset to full scale and hidden.
        crateContainerTrans.localScale = Vector3.one;
        crateContainerTrans.gameObject.SetActive(false);

        // The high-score element is enabled only outside multiplayer.
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.HighScore, !HtrGame.InMultiplayer);
    }

    /// <summary>
    /// Called with bonus set to true after a watched ad, which skips the opening delay; the checks
    /// that follow rely on persisted flags.
    /// </summary>
    private IEnumerator EorCr(bool bonus = false)
    {
        Finished = false;

        challengeModeFailed.SetActive(false);
        challengeModeSuccess.SetActive(false);

        CrossPromoPopUp.instance.ShowSmallIcon();

        // In challenge mode every listed object is hidden for the whole screen.
        if (HtrGame.Inst.challengeMode)
        {
            for (int i = 0; i < challangeModeDisable.Length; i++)
            {
                challangeModeDisable[i].SetActive(false);
            }
        }

        if (!bonus && !skip)
        {
            yield return new WaitForSeconds(eorStartDelay);
        }

        input = false;
        challangeReward = false;
        if (HtrGame.Inst.challengeMode)
        {
            string challengeCarCode = UI_ChallengeMode.Inst.freeCars[HtrGame.Inst.curChallengeMode].carCode;
            // Success needs both a score at or above the car's target and a won round. The car is
            // unlocked once, with a popup the coroutine waits on. The success banner shows even if
            // the car was already unlocked.
            if (UI_HUD.Score >= UI_ChallengeMode.Inst.freeCars[HtrGame.Inst.curChallengeMode].targetScore && UI_HUD.won)
            {
                if (!HtrInventory.CarLookup[challengeCarCode].S_Unlocked)
                {
                    HtrInventory.CarLookup[challengeCarCode].S_Unlocked = true;
                    PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Car Unlocked!", UI_ChallengeMode.Inst.freeCars[HtrGame.Inst.curChallengeMode].unlockImage, "You have unlocked the [X]!".Replace("[X]", HtrInventory.CarLookup[challengeCarCode].name), string.Empty, PopupWindowContainer.PopupIDs.EightysChallange, () =>
                    {
                        challangeReward = true;
                    }, null));

                    while (!challangeReward)
                    {
                        yield return null;
                    }
                }

                challengeModeSuccess.SetActive(true);
            }
            else
            {
                challengeModeFailed.SetActive(true);
            }
        }

        // This is the first tap-to-continue prompt, the experience tutorial. The level-up prompt
        // at the end of the sequence has a flag of its own; with the tutorials off that prompt is
        // skipped, and this one completes it.
        if (!S_XpNufCompleted)
        {
            // Continue is cleared before the popup opens, so the wait loop below holds until the
            // popup's callback sets it.
            HtrNuf.Continue = false;
            PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, null, string.Empty, PopupWindowContainer.PopupIDs.TapToContinue, () => { HtrNuf.Continue = true; }, null));
            while (!HtrNuf.Continue)
            {
                yield return null;
            }

            S_XpNufCompleted = true;
            if (HtrDebug.Inst.disableFtue)
            {
                S_LevelUpNufCompleted = true;
            }

            TutorialManager.AdvanceTutorial();

            yield return StartCoroutine(CustUtils.Delay(eorInterval, null, null, () => skip));
        }

        // The comparison includes equality, so a score equal to the stored high score also plays
        // the "New" animation.
        if (UI_HUD.Score >= HtrGame.S_HighScore)
        {
            highScoreAnim.Play("New", 0, 0f);
            if (!skip)
            {
                yield return StartCoroutine(CustUtils.Delay(eorInterval, null, null, () => skip));
            }
        }

        // The player bar is only animated outside challenge mode.
        if (!HtrGame.Inst.challengeMode)
        {
            float prevVal = playerXpSlider.value;
            if (UI_HUD.Score > 0)
            {
                playerXPAnim.SetBool("Adding", true);
                // The duration is proportional to the part of the bar still to fill. With the bar
                // at 0.4 and progress clamped to 1, a barTickUpTime of 2 gives 1.2 seconds.
                yield return StartCoroutine(CustUtils.PausableTimerLoop((Mathf.Min(HtrGame.LevelProgress, 1) - prevVal) * barTickUpTime, t =>
                {
                    AudioController.Play("Player_Tick");
                    playerXpSlider.value = xpFillWeight.Evaluate(Mathf.SmoothStep(prevVal, Mathf.Min(HtrGame.LevelProgress, 1), t));
                }, () => paused, () => skip));

                // The final value is written after the loop, so the bar ends at the target even if
                // the loop was cut short.
                playerXpSlider.value = xpFillWeight.Evaluate(Mathf.Min(HtrGame.LevelProgress, 1));

                playerXPAnim.SetBool("Adding", false);

                if (!skip)
                {
                    yield return StartCoroutine(CustUtils.Delay(eorInterval, null, null, () => skip));
                }

                // Runs once for each level CheckLevelUp reports. Each pass waits for the level-up,
                // unlock and rate-me screens to clear, then refills the bar from empty to the new
                // progress.
                while (HtrGame.Inst.CheckLevelUp())
                {
                    CrossPromoPopUp.instance.RemoveSmallIcon(()=> {  });
                    leveledUp = true;
                    lockButtons = true;

                    // Buttons stay locked while these screens are up, so RestartGame cannot act
                    // underneath them.
                    while (PanelManager.PanelLookup[PanelID.PlayerLevelUp].gameObject.activeSelf || PanelManager.PanelLookup[PanelID.Unlock].gameObject.activeSelf || UI_Unlock.ShowRateMe)
                    {
                        yield return null;
                    }

                    lockButtons = false;

                    playerXPAnim.SetBool("Adding", true);
                    yield return StartCoroutine(CustUtils.PausableTimerLoop(Mathf.Min(HtrGame.LevelProgress, 1) * barTickUpTime, t =>
                    {
                        playerXpSlider.value = xpFillWeight.Evaluate(Mathf.SmoothStep(0, Mathf.Min(HtrGame.LevelProgress, 1), t));
                    }, () => paused, () => skip));

                    playerXpSlider.value = xpFillWeight.Evaluate(Mathf.Min(HtrGame.LevelProgress, 1));

                    playerXPAnim.SetBool("Adding", false);

                    // Shown on the first level-up past level 1, with the coroutine held until the
                    // popup's callback.
                    if (!S_XpLootBoxCompleted && HtrGame.S_Level > 1)
                    {
                        S_XpLootBoxCompleted = true;
                        TutorialManager.AdvanceTutorial();
                        HtrNuf.Continue = false;
                        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, null, string.Empty, PopupWindowContainer.PopupIDs.XpLootBox, () => { HtrNuf.Continue = true; }, null));
                        while (!HtrNuf.Continue)
                        {
                            yield return null;
                        }

                        if (!skip)
                        {
                            yield return StartCoroutine(CustUtils.Delay(eorInterval, null, null, () => skip));
                        }
                    }

                    // Buttons stay locked after the level-ups when the garage tutorial will
                    // follow. That step, further down, clears the lock.
                    lockButtons = HtrGame.S_Level > 1 && !S_GarageNufCompleted && !HtrDebug.Inst.disableFtue;
                }

                playerXpSlider.value = xpFillWeight.Evaluate(HtrGame.LevelProgress);
            }

            if (!skip)
            {
                yield return StartCoroutine(CustUtils.Delay(eorInterval, null, null, () => skip));
            }
        }

        // The level-up tutorial prompt, shown once.
        if (!S_LevelUpNufCompleted && !HtrDebug.Inst.disableFtue)
        {
            yield return new WaitForSeconds(eorInterval);

            HtrNuf.Inst.SetNufType(HtrNuf.Type.InGame);

            PanelManager.Instance.Transition(PanelID.FTUE, "On");
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, "LEVEL UP YOUR PROFILE TO WIN LOOT BOXES");
            while (HtrControls.Touch)
            {
                yield return null;
            }

            while (!HtrControls.Touch)
            {
                yield return null;
            }

            PanelManager.Instance.Transition(PanelID.FTUE, "Off");
            S_LevelUpNufCompleted = true;
        }

        yield return new WaitForSeconds(eorInterval);

        // The same condition used to set lockButtons above, so this step is what releases it.
        if (HtrGame.S_Level > 1 && !S_GarageNufCompleted && !HtrDebug.Inst.disableFtue)
        {
            PanelManager.Instance.Transition(PanelID.FTUE, "On");
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, Localisation.Inst.GetLocalisedString("ENTER THE GARAGE", "nuf"));
            while (HtrControls.Touch)
            {
                yield return null;
            }

            while (!HtrControls.Touch)
            {
                yield return null;
            }

            // This flag makes Update keep the tutorial pointer on the garage button.
            UI_Garage.S_ShowGarageNuf = true;
            S_GarageNufCompleted = true;
            TutorialManager.AdvanceTutorial();
            HtrNuf.Inst.SetNufType(HtrNuf.Type.Eor);
            lockButtons = false;
        }

        // The first purchase package is queued once, and only outside multiplayer.
        if (!HtrGame.InMultiplayer && UI_Unlock.ShowFpp)
        {
            HtrStore.S_FppShown = true;
            UI_Unlock.ShowFpp = false;
            PopupWindowUI.instance.PopupOrQueue(PopupWindowContainer.PopupIDs.FirstPurchasePackage);
        }

        // From here the exit buttons and the player level popup respond.
        Finished = true;

        if (!CrossPromoPopUp.instance.SmallIconActive())
        {
            CrossPromoPopUp.instance.ShowSmallIcon();
        }
    }

    private void Update()
    {
        // The pointer position is refreshed each frame, so it follows the garage button if that
        // button moves.
        if (UI_Garage.S_ShowGarageNuf)
        {
            HtrNuf.Inst.SetGarageNufPos(garageButton.position, (int)HtrNuf.Type.Eor);
        }

        if (Input.touchCount > 0)
        {
            input = true;
        }
    }

    /// <summary>
    /// Replaces any previous display car with a fresh copy of the equipped car on the UI layer. Its
    /// trail, lights and HtrPlayer component are turned off so it only serves as a display.
    /// </summary>
    private void SpawnCar()
    {
        if (carGO != null)
        {
            Destroy(carGO);
        }

        carGO = Instantiate(HtrInventory.S_EquippedCar.Prefab);
        // Passing false keeps the prefab's local transform, so the car sits at the locator's own
        // position.
        carGO.transform.SetParent(carLocator, false);
        carGO.SetLayerRecursive("UI");
        HtrPlayer ch = carGO.GetComponent<HtrPlayer>();
        HtrInventory.Inst.UpdateCar(HtrInventory.S_EquippedCar, ch);
        ch.SetTrailEnabled(false);
        ch.SetLightsEnabled(false);
        ch.enabled = false;
    }

    /// <summary>
    /// The running animation is paused while the offer is shown. Declining clears the pause, and
    /// accepting stops the coroutine outright while the ad runs.
    /// </summary>
    public void AdWatchOffer()
    {
        paused = true;

        // Declining clears the pause; accepting calls AdWatchAccept.
        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Double XP", null, "Double your XP by watching an ad?", string.Empty, PopupWindowContainer.PopupIDs.Default, AdWatchAccept, () => { paused = false; }));
    }

    /// <summary>
    /// In the editor the coroutine is always stopped. In both branches the bonus offer is passed
    /// AdWatchSuccess as its callback.
    /// </summary>
    public void AdWatchAccept()
    {
        // With no ad to show, the sequence goes on where it was paused.
        if (!Application.isEditor && !Heyzap.HZIncentivizedAd.IsAvailable())
            paused = false;
        else
            StopCoroutine(eorIe);
        AdHandler.Inst.AcceptBonusXpOffer(AdWatchSuccess);
    }

    /// <summary>
    /// Adds the raw round score once more to both the player and the car. It then swaps the button
    /// for the claimed state and restarts EorCr in bonus mode, so the bar animates on from its
    /// current value.
    /// </summary>
    public void AdWatchSuccess()
    {
        paused = false;
        HtrGame.S_Xp += UI_HUD.Score;
        HtrInventory.S_SelectedCar.S_Xp += UI_HUD.Score;
        doubleScoreClaimedHierarchy.SetActive(true);
        doubleScoreButtonHierarchy.SetActive(false);
        StartCoroutine(eorIe = EorCr(true));
        VOHandler.Inst.TriggerVO("VO_XPUpgradeApplied");
    }
    
    /// <summary>
    /// Acts in two phases: before Finished a tap may only set skip, and after Finished it restarts
    /// the round.
    /// </summary>
    public void RestartGame()
    {
        // Nothing happens while a level-up or unlock panel is open, while the buttons are locked,
        // or while a round that scored is still owed the level-up tutorial.
        if (PanelManager.PanelLookup[PanelID.PlayerLevelUp].gameObject.activeSelf ||
            PanelManager.PanelLookup[PanelID.CarLevelUp].gameObject.activeSelf ||
            PanelManager.PanelLookup[PanelID.Unlock].gameObject.activeSelf ||
            (!S_LevelUpNufCompleted && UI_HUD.Score > 0 && !HtrDebug.Inst.disableFtue) ||
            lockButtons)
        {
            return;
        }

        // Once skip is set but the sequence has not finished, further taps do nothing.
        if (skip || Finished)
        {
            if (Finished)
            {
                skip = false;
                UI_DoubleXP.ExtraTime = 0f;
				// The restart runs inside the interstitial check's callback, so it happens after
				// any ad is shown.
				AdHandler.Inst.CheckShowInterstitial(HtrGame.InMultiplayer, () =>
				{
	                HtrGame.InMultiplayer = false;
		            HtrGame.InLocalChallenge = false;
			        PanelManager.Instance.SwitchToScreen(PanelID.EOR, PanelID.HUD);
                    CrossPromoPopUp.instance.RemoveSmallIcon(()=> {  });
				    HtrGame.Inst.RestartGame();
				});
            }
        }
        else
        {
            // Skipping is only offered past level 1 after the level-up tutorial. It is held back
            // while a pending loot-box tutorial follows a level-up, and until the garage tutorial
            // is done and its pointer is off.
            if (HtrGame.S_Level > 1 && S_LevelUpNufCompleted)
            {
                if (leveledUp && !S_XpLootBoxCompleted)
                {
                    return;
                }

                if (S_GarageNufCompleted && !UI_Garage.S_ShowGarageNuf)
                {
                    skip = true;
                }
            }
        }
    }

    /// <summary>
    /// Uses the same gate as TransitionToGarage. The game is reset here only when no interstitial
    /// is shown.
    /// </summary>
    public void Reset()
    {
        if ((!S_LevelUpNufCompleted && UI_HUD.Score > 0) ||
            lockButtons ||
            !Finished)
        {
            return;
        }

        UI_DoubleXP.ExtraTime = 0f;
        if (AdHandler.Inst.CheckShowInterstitial(HtrGame.InMultiplayer) == false)
        {
	        HtrGame.InMultiplayer = false;
            HtrGame.InLocalChallenge = false;
            HtrGame.Inst.Reset();
            CrossPromoPopUp.instance.RemoveSmallIcon(()=> {  });
        }
    }

    public void TransitionToGarage()
    {
        if ((!S_LevelUpNufCompleted && UI_HUD.Score > 0) ||
            lockButtons ||
            !Finished)
        {
            return;
        }

        UI_DoubleXP.ExtraTime = 0f;

        AudioController.Stop("Engine_Lp");
        AudioController.Stop("Car_Drifting");

        PanelManager.Instance.SwitchToScreen(PanelID.EOR, PanelID.Garage);
        Garage.Inst.SetGarageCamera(HtrInventory.SlotType.Car);
        Garage.CorrectSwivel = false;

		// The skybox is destroyed unless the debug flag keeps it.
		if (!HtrDebug.Inst.disableSkybox)
		{
			Destroy(HtrGame.Skybox.gameObject);
		}

		HtrGame.Inst.TransitionToGarage();

        HtrGame.straightToGarage = true;

        CrossPromoPopUp.instance.RemoveSmallIcon(()=> {  });

		if (AdHandler.Inst.CheckShowInterstitial(HtrGame.InMultiplayer))
		{
            return;
		}
    }

    /// <summary>
    /// The GameObject's name is passed as the second argument of each localisation lookup.
    /// </summary>
    public void ShowCarLevelPopup()
    {
        PopupMessageBase.PopupInfo info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Car Upgrades", name), null, Localisation.Inst.GetLocalisedString("Levelling up cars will improve their stats", name), null, PopupWindowContainer.PopupIDs.SingleOption);
        PopupWindowUI.instance.PopupOrQueue(info);
    }

    /// <summary>
    /// Ignored until the end-of-round sequence has finished.
    /// </summary>
    public void ShowPlayerLevelPopup()
    {
        if (Finished)
        {
            PopupMessageBase.PopupInfo info = new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Player Level", name), null, Localisation.Inst.GetLocalisedString("Increasing player level earns loot boxes", name), null, PopupWindowContainer.PopupIDs.SingleOption);
            PopupWindowUI.instance.PopupOrQueue(info);
        }
    }

    /// <summary>
    /// Shows the cross-promo icon if hidden and removes it if shown.
    /// </summary>
    public void CrossPromoToggle()
    {
        if (CrossPromoPopUp.instance.SmallIconActive())
        {
            CrossPromoPopUp.instance.RemoveSmallIcon(() => { });
        }
        else
        {
            CrossPromoPopUp.instance.ShowSmallIcon();
        }
    }
}
