/*
 * Main menu screen. On enable it refreshes the XP bar, store button and challenge button, and its
 * button handlers hand off to game singletons. It also runs an hourly watch-an-ad lootbox offer:
 * Update shows the button once an hour has passed since the start time saved in PlayerPrefs, and
 * OpenLootbox restarts that hour.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System;

public class UI_MainMenu : MonoBehaviour
{
    public static UI_MainMenu Inst;
    public GameObject globalNotification;

    [SerializeField] private Slider xpSlider;
    [SerializeField] private float slideTime;

    [SerializeField] private GameObject challengeButton;

	[SerializeField] private GameObject hourLootBox;

    public bool MultiOnBoardPopupOn { get ; set; }

    public Transform socialButtonTransform;

    /// <summary>
    /// Stored in PlayerPrefs as an int 1 or 0, since PlayerPrefs has no bool type.
    /// </summary>
    public static bool S_ShowMultiOnBoard
    {
        get { return PlayerPrefs.GetInt ("S_ShowMultiOnBoard", 0) == 1 ? true : false; }
        set { PlayerPrefs.SetInt ("S_ShowMultiOnBoard", value ? 1 : 0); }
    }

	public static bool S_MpAnalyticsSent
	{
		get { return PlayerPrefs.GetInt ("S_MpAnalyticsSent", 0) == 1 ? true : false; }
		set { PlayerPrefs.SetInt ("S_MpAnalyticsSent", value ? 1 : 0); }
	}

	public static DateTime S_HourTimerStart
	{
		// Saved as the DateTime.ToBinary value in a string. The default "0" gives the earliest
		// DateTime, so the hourly box is offered on first run.
		get { return System.DateTime.FromBinary( System.Convert.ToInt64 ( PlayerPrefs.GetString ("S_HourTimerStart", "0") ) ); }
		set { PlayerPrefs.SetString ("S_HourTimerStart", value.ToBinary().ToString()); }
	}

    void Awake()
    {
        Inst = this;
    }

    public void Init()
    {
        UpdateXpSlider();
    }

    void OnEnable()
    {
        // The XP bar is refreshed on enable only after RemoteSync reports synced.
        if(RemoteSync.Synced)
            UpdateXpSlider();

		UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.StoreButton, UI_Garage.S_GarageNufShown);
		HtrStore.Inst.CheckFppResurface ();

        if (!HtrNuf.S_NufCompleted && challengeButton != null) 
        {
            challengeButton.SetActive (false);
        }
    }

    public void TransitionToGame()
    {
        HtrGame.Inst.TransitionToGame(true);
    }

    public void TransitionToGarage()
    {
		PanelManager.Instance.SwitchToScreen(PanelID.MainMenu, PanelID.Garage);
        Garage.Inst.SetGarageCamera(HtrInventory.SlotType.Car);
        Garage.CorrectSwivel = false;
        HtrGame.Inst.TransitionToGarage();
    }

    public void ToggleMute()
    {
        HtrGame.Inst.ToggleMute();
    }

    public void ShowLeaderboards()
    {
        Leaderboards.Inst.ShowLeaderboards();
    }

    public void BonusXp()
    {
        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Bonus XP", null, "Watch Ad for bonus XP?", string.Empty,
            PopupWindowContainer.PopupIDs.DoubleChestCoins, UI_DoubleXP.Inst.AdWatchOfferXPBoost, null));
    }

    /// <summary>
    /// Eases from the bar's current value to LevelProgress over slideTime. It runs on HtrGame's
    /// object, so it finishes even if the menu is disabled, and the end callback snaps the bar to
    /// the exact value.
    /// </summary>
    public void UpdateXpSlider()
    {
        float prevVal = xpSlider.value;
        HtrGame.Inst.StartCoroutine(CustUtils.TimerLoop(slideTime, (float t) => 
        { 
            xpSlider.value = Mathf.SmoothStep(prevVal, HtrGame.LevelProgress, t); 
        }, 
        ()=>
        {
            xpSlider.value = HtrGame.LevelProgress;
        }, false));
    }

    /// <summary>
    /// Waits a frame, then shows the multiplayer unlock popup and waits for its callback to clear
    /// the flag. It then reuses the same flag to keep the garage pointer on the social button each
    /// frame until something sets it false again.
    /// </summary>
    IEnumerator MultiOnBoardCr()
    {
        yield return null;
        MultiOnBoardPopupOn = true;
        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, string.Empty, string.Empty,
            PopupWindowContainer.PopupIDs.MPUnlock, () => {MultiOnBoardPopupOn = false;}, null));
        while(MultiOnBoardPopupOn)
            yield return null;

        PanelManager.Instance.Transition(PanelID.FTUE, "On");
        HtrNuf.Inst.SetNufType(HtrNuf.Type.Garage);

		MultiOnBoardPopupOn = true;
		while(MultiOnBoardPopupOn)
		{
            HtrNuf.Inst.SetGarageNufPos(socialButtonTransform.position, (int)HtrNuf.Type.Garage);
			yield return null;
		}

        PanelManager.Instance.Transition(PanelID.FTUE, "Off");
    }

	public void OpenFpp()
	{
        PopupWindowUI.instance.PopupOrQueue(PopupWindowContainer.PopupIDs.FirstPurchasePackage);
	}

	public void XpBoost()
	{
		// The boost is offered only while the multiplier is exactly 1.
		if (UI_DoubleXP.XpMultiplier != 1f) return;
		UI_DoubleXP.Inst.AdWatchOfferXPBoost ();
	}

	void Update ()
	{
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.XpTimer, UI_DoubleXP.XpTimeLeft);

		// Negative once a full hour has passed since S_HourTimerStart.
		TimeSpan span = UI_MainMenu.S_HourTimerStart + TimeSpan.FromHours (1) - System.DateTime.Now;

		if ( hourLootBox != null )
		{
			if ( span.TotalSeconds < 0 )
				hourLootBox.SetActive ( true );
			else
				hourLootBox.SetActive ( false );
		}
	}

	public void HourLootBox()
	{
        PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Hourly Lootboox!", null, "Watch an ad for a Lootbox!", string.Empty,
            PopupWindowContainer.PopupIDs.Default, ShowRewardedAd, null));
	}

	void ShowRewardedAd()
	{
		AdHandler.Inst.ShowIncentivizedAd(OpenLootbox, "Hour Lootbox");
	}

	void OpenLootbox()
	{
		// The hour restarts only when the ad reward is granted, not when the offer is opened.
		S_HourTimerStart = DateTime.Now;
		HtrGatcha.AddPendingBox(HtrGatcha.BoxType.NoCar);
		HtrGatcha.Inst.OpenBoxes();
	}
}
