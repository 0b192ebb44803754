/*
 * Runs the crate-opening reward screen. CheckReward draws a code from HtrGatcha, or
 * SetChallengeReward supplies one. InitUnlock then builds either a car model or an item display,
 * plus an optional car banner. Each ProgressUnlock call steps the state machine from Start to
 * Opening to RewardReady. ClaimReward unlocks the item and either restarts for another pending box
 * or plays the claim animation; ProgressUnlock then calls RewardClaimed, which clears Opening and
 * queues follow-up popups. ReRoll shows an incentivized ad and, when it completes, redraws the
 * reward, at most once per opening.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Unlock : MonoBehaviour
{

    [SerializeField] private Animator panelAnim;
    [SerializeField] private Animator unlockAnim;
    [SerializeField] private string storeUrl;
    [SerializeField] private GameObject carHolder;
    [SerializeField] private GameObject itemHolder;
    [SerializeField] private GameObject carBanner;
    [SerializeField] private GarageItemButton itemDisplay;
    [SerializeField] private Text rarityText;
    [SerializeField] private GameObject reRollButton;

    [Header("Car Banner")]
    [SerializeField] private Transform bannerCarHolder;
    [SerializeField] private Text txtCarType;
    [SerializeField] private Text txtCarTypeBanner;
    [SerializeField] private Image imgCarBadge;
    [SerializeField] private Image imgCarBadgeBanner;
    [SerializeField] private Text txtPartType;
    /// <summary>
    /// Its anchored y is set to rewardOffsetDefault for a plain item and to rewardOffsetCarPart for
    /// an item tied to a known car. Car rewards leave it as it was.
    /// </summary>
    [SerializeField] private RectTransform rewardOffsetRectTrans;
    [SerializeField] private float rewardOffsetDefault;
    [SerializeField] private float rewardOffsetCarPart;
    [Header("Reward Claiming")]
    [SerializeField] private GameObject buttonContainer;

    /// <summary>
    /// States advance in declaration order. RewardReady waits for ClaimReward, which sets Claiming;
    /// the RewardClaimed state is terminal.
    /// </summary>
    public enum UnlockStates
    {
        Start,
        Opening,
        RewardReady,
        Claiming,
        RewardClaimed,
    }

    public static UI_Unlock Inst { get; private set; }
    /// <summary>
    /// Written by CheckReward or SetChallengeReward and read by InitUnlock, ClaimReward and
    /// ReRollUnlock. An empty value means there is nothing to show.
    /// </summary>
    public static string RewardCode { get; private set; }
    /// <summary>
    /// True from InitUnlock until RewardClaimed runs.
    /// </summary>
    public static bool Opening { get; private set; }
    /// <summary>
    /// Persisted through PlayerPrefs as 1 or 0; a missing key reads as false.
    /// </summary>
    public static bool S_MultiOnBoardShown
    {
        get
        {
            return PlayerPrefs.GetInt("S_MultiOnBoardShown", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("S_MultiOnBoardShown", value ? 1 : 0);
        }
    }
    public static bool S_RateMeShown
    {
        get
        {
            return PlayerPrefs.GetInt("S_RateMeShown", 0) == 1;
        }
        set
        {
            PlayerPrefs.SetInt("S_RateMeShown", value ? 1 : 0);
        }
    }

    UnlockStates unlockState;
    GameObject carModel;
    GameObject bannerCarModel;

    [HideInInspector] public bool rewardClaimed;
    bool isCar;
    bool showCarBanner;
    /// <summary>
    /// While true, the re-roll button stays hidden when the Opening step completes.
    /// </summary>
    internal static bool reRollingBlocked;
    /// <summary>
    /// Limits re-rolls to one per opening. It is reset on enable and when ClaimReward restarts for
    /// another pending box.
    /// </summary>
    bool hasReRolled;

    void Awake()
    {
        Inst = this;
        rewardClaimed = false;
    }

    private void OnEnable()
    {
        // Claim and re-roll buttons stay hidden until ProgressUnlock reaches RewardReady.
        buttonContainer.SetActive(false);
        hasReRolled = false;
    }

    public bool CheckReward()
    {
        // The assignment inside the call stores the drawn code and isCar even when the draw is
        // empty, so a failed draw also clears RewardCode.
        return !string.IsNullOrEmpty(RewardCode = HtrGatcha.Inst.GetReward(out isCar));
    }

    /// <summary>
    /// These one-shot flags are consumed by RewardClaimed after the reward is claimed.
    /// </summary>
    public static bool ShowMultiOnBoard { get; set; }
    public static bool ShowRateMe { get; set; }
    public static bool ShowFpp { get; set; }

    /// <summary>
    /// Set only for item rewards; ClaimReward unlocks it and clears it.
    /// </summary>
    HtrInventory.Item unlockItem = null;

    public void InitUnlock()
    {
        Opening = true;
        rewardClaimed = false;
        Debug.Log("InitUnlock(), RewardCode = '" + RewardCode + "'");
        // With no reward, the screen goes straight to the claimed state and queues the follow-up
        // popups.
        if (string.IsNullOrEmpty(RewardCode))
        {
            RewardClaimed();
            return;
        }

        // Destroying the previous model stops repeated openings from stacking cars in the holder.
        if (carModel)
        {
            Destroy(carModel);
        }

        carHolder.SetActive(isCar);
        itemHolder.SetActive(!isCar);

        // A car is unlocked as soon as it is shown, while an item waits for ClaimReward to unlock
        // it.
        if (isCar)
        {
            var car = HtrInventory.CarLookup[RewardCode];
            car.S_Unlocked = true;
            carModel = Instantiate(car.Prefab);
            carModel.transform.SetParent(carHolder.transform, false);
            carModel.SetLayerRecursive("Unlock");
            var htrPlayer = carModel.GetComponent<HtrPlayer>();
            htrPlayer.enabled = false;
            HtrInventory.Inst.UpdateCar(car, htrPlayer);
            htrPlayer.SetLightsEnabled(false);
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.PartName, string.Empty);
        }
        else
        {
            var item = HtrInventory.ItemLookup[RewardCode];
            itemDisplay.SetItem(item, true);
            unlockItem = item;
        }

        showCarBanner = false;
        carBanner.SetActive(false);
        if (!string.IsNullOrEmpty(RewardCode))
        {
            if (isCar)
            {
                txtCarType.text = HtrInventory.CarLookup[RewardCode].name;
                imgCarBadge.enabled = true;
                // The badge key is built from the car name: a car named X uses sprite "CarBadge_X"
                // in the "Badges" set.
                imgCarBadge.sprite = HtrInventory.SpriteLookup["Badges"]["CarBadge_" + HtrInventory.CarLookup[RewardCode].name];
            }
            else
            {
                txtCarType.text = string.Empty;
                imgCarBadge.enabled = false;
                rarityText.text = Localisation.Inst.GetLocalisedString(HtrInventory.ItemLookup[RewardCode].rarity.ToString(), this.name);

                // include banner only if this item is a part of a car, eg. the first part of this car is unlocked
                if (string.IsNullOrEmpty(HtrInventory.ItemLookup[RewardCode].correspondingCarCode) ||
                    !HtrInventory.CarLookup.ContainsKey(HtrInventory.ItemLookup[RewardCode].correspondingCarCode))
                {
                    showCarBanner = false;
                    rewardOffsetRectTrans.anchoredPosition = new Vector2(0, rewardOffsetDefault);
                }
                else
                {
                    txtCarTypeBanner.text = HtrInventory.CarLookup[HtrInventory.ItemLookup[RewardCode].correspondingCarCode].name;
                    SpawnBannerCar(HtrInventory.ItemLookup[RewardCode].correspondingCarCode);
                    showCarBanner = true;
                    rewardOffsetRectTrans.anchoredPosition = new Vector2(0, rewardOffsetCarPart);
                    imgCarBadgeBanner.sprite = HtrInventory.SpriteLookup["Badges"]["CarBadge_" + HtrInventory.CarLookup[HtrInventory.ItemLookup[RewardCode].correspondingCarCode].name];
                }
            }
        }

        // The state is set last, so the next ProgressUnlock call opens the crate.
        unlockState = UnlockStates.Start;
    }

    /// <summary>
    /// Spawns whatever car code it is given, not necessarily the static RewardCode.
    /// </summary>
    private void SpawnBannerCar(string carCode)
    {
        // Unlike the main reward car, this copy goes on the "UI" layer and has its trail disabled
        // as well as its lights.
        if (bannerCarModel)
        {
            Destroy(bannerCarModel);
        }
        
        var car = HtrInventory.CarLookup[carCode];
        bannerCarModel = Instantiate(car.Prefab);
        bannerCarModel.transform.SetParent(bannerCarHolder, false);
        bannerCarModel.SetLayerRecursive("UI");
        var htrPlayer = bannerCarModel.GetComponent<HtrPlayer>();
        htrPlayer.enabled = false;
        HtrInventory.Inst.UpdateCar(car, htrPlayer);
        htrPlayer.SetLightsEnabled(false);
        htrPlayer.SetTrailEnabled(false);
    }

    public void ProgressUnlock()
    {
        // RewardReady and RewardClaimed do nothing here, so extra calls in those states are
        // harmless.
        switch (unlockState)
        {
            case UnlockStates.Start:
                OpenCrate();
                AudioController.Play("UI_BoxOpen");
                break;
            case UnlockStates.Opening:
                Debug.Log("Opening, reRollingBlocked = " + reRollingBlocked + ", hasReRolled = " + hasReRolled);
                if (reRollButton != null)
                {
                    reRollButton.SetActive(!reRollingBlocked && !hasReRolled);
                }
                buttonContainer.SetActive(true);
                unlockState = UnlockStates.RewardReady;
                break;
            case UnlockStates.RewardReady:
                break;
            case UnlockStates.Claiming:
                RewardClaimed();
                break;
            case UnlockStates.RewardClaimed:
                break;
            default:
                throw new UnityException("Warning: Unhandled UnlockState " + unlockState);
        }
    }

    /// <summary>
    /// InitUnlock always hides the banner, so it appears only when this is called and showCarBanner
    /// was set for a car part.
    /// </summary>
    public void ShowCarBanner()
    {
        carBanner.SetActive(showCarBanner);
    }

    public void OpenCrate()
    {
        unlockState = UnlockStates.Opening;
        // A normalized time of 0 restarts the clip from its start, even if it is already playing.
        panelAnim.Play("Open", 0, 0);
        unlockAnim.Play("Open", 0, 0);
    }

    public void ClaimReward()
    {
        // Item rewards are unlocked only here, so an item that is re-rolled away is never granted.
        if (unlockItem != null)
        {
            unlockItem.S_Unlocked = true;
            unlockItem = null;
        }

        buttonContainer.SetActive(false);
        unlockState = UnlockStates.Claiming;
        rewardClaimed = true;
        // When another box is pending and the draw succeeds, RewardCode and isCar already hold the
        // next reward. The state stays at Claiming and the notification icons are not refreshed on
        // this path.
        if (HtrGatcha.PendingBoxes && CheckReward())
        {
            hasReRolled = false;
            panelAnim.Play("Restart", 0, 0);
            unlockAnim.Play("Restart", 0, 0);
            return;
        }

        panelAnim.Play("Claim", 0, 0);
        unlockAnim.Play("Claim", 0, 0);

        UI_Garage.Inst.UpdateNewNotificationIcons();
    }

    public void RewardClaimed()
    {
        unlockState = UnlockStates.RewardClaimed;
        Opening = false;
        // The multiplayer onboarding flags are set once and the request is cleared.
        if (ShowMultiOnBoard)
        {
            S_MultiOnBoardShown = true;
            HtrNuf.S_MpOnBoardCompleted = true;
            UI_MainMenu.S_ShowMultiOnBoard = true;
            ShowMultiOnBoard = false;
        }
        // ShowRateMe is left set here. It is cleared by OpenStorePage or CancelPopup, so the
        // prompt can be requested again until the player answers.
        if (ShowRateMe)
        {
            S_RateMeShown = true;
            PopupWindowUI.instance.PopupOrQueue(
                new PopupMessageBase.PopupInfo(string.Empty,
                                               null,
                                               string.Empty,
                                               string.Empty,
                                               PopupWindowContainer.PopupIDs.RateUsEnjoy,
                                               RateMePopup,
                                               CancelPopup));
        }
        // While the game is in the Eor state the popup is skipped and ShowFpp stays set, so a
        // later claim can show it.
        if (ShowFpp && HtrGame.CurrentState != HtrGame.State.Eor)
        {
            HtrStore.S_FppShown = true;
            ShowFpp = false;
            PopupWindowUI.instance.PopupOrQueue(PopupWindowContainer.PopupIDs.FirstPurchasePackage);
        }
    }

    /// <summary>
    /// Accepting the first rate prompt leads to this second prompt; accepting that one opens the
    /// store page.
    /// </summary>
    public void RateMePopup()
    {
        PopupWindowUI.instance.PopupOrQueue(
            new PopupMessageBase.PopupInfo(string.Empty,
                                           null,
                                           string.Empty,
                                           string.Empty,
                                           PopupWindowContainer.PopupIDs.RateUsPrompt,
                                           OpenStorePage,
                                           CancelPopup));
    }

    public void OpenStorePage()
    {
        ShowRateMe = false;
        Application.OpenURL("https://play.google.com/store/apps/details?id=com.veltenor.drifty");
    }

    public void ReRoll()
    {
        // ReRollUnlock runs as the ad's completion callback.
        AdHandler.Inst.ShowIncentivizedAd(ReRollUnlock, "Re Roll");
    }

    void ReRollUnlock()
    {
        // InitUnlock had already unlocked the shown car, so it is locked again before the redraw.
        if (isCar && HtrInventory.CarLookup[RewardCode].S_Unlocked)
        {
            var car = HtrInventory.CarLookup[RewardCode];
            car.S_Unlocked = false;
        }

        // A paid box is added to the pending boxes only while the Store panel is shown.
        if (PanelManager.Instance.IsScreenEnabled(PanelID.Store))
        {
            HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Paid);
        }

        buttonContainer.SetActive(false);
        unlockItem = null;
        hasReRolled = true;
        // Draws a new reward and rebuilds the display, then ProgressUnlock opens the crate at once
        // because the state is Start.
        CheckReward();
        InitUnlock();
        unlockState = UnlockStates.Start;
        ProgressUnlock();
    }

    public void CancelPopup()
    {
        ShowRateMe = false;
    }

    /// <summary>
    /// Sets the code InitUnlock will show, and whether it is a car, bypassing the gatcha draw.
    /// </summary>
    public void SetChallengeReward(string code)
    {
        RewardCode = code;
        // Any code that is not a car key is treated by InitUnlock as a key into ItemLookup.
        isCar = HtrInventory.CarLookup.ContainsKey(code);
    }
}
