/*
 * Offers rewarded-ad boosts: an XP multiplier when in multiplayer, otherwise extra round time, by
 * showing one button hierarchy or the other. Each offer pauses the game and queues a confirmation
 * popup; accepting asks the ad handler to play an ad with a success callback, and declining
 * unpauses. A successful XP ad records the watch time, which the static multiplier and countdown
 * text derive from. A successful time ad stores ExtraTime and restarts the game transition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using UnityEngine.UI;

public class UI_DoubleXP : MonoBehaviour
{
	[SerializeField]
	private GameObject timeBoostHierarchy = null;

	[SerializeField]
	private GameObject xpBoostHierarchy = null;

	public static UI_DoubleXP Inst = null;

	public static float ExtraTime = 0;

	/// <summary>
	/// The remote multiplier applies while now is within RewardedAdXpTime minutes of the last
	/// watch; otherwise this is 1.
	/// </summary>
	public static float XpMultiplier => LastXpWatchTime.AddMinutes(RemoteSync.RewardedAdXpTime) >= DateTime.Now ? RemoteSync.RewardedAdXpMulti : 1;

	public static string XpTimeLeft
	{
		get
		{
			TimeSpan timeSpan = LastXpWatchTime.AddMinutes(RemoteSync.RewardedAdXpTime) - DateTime.Now;
			// Empty whenever the multiplier is 1; for example 90 seconds left formats as "1:30".
			return XpMultiplier == 1 ? string.Empty : String.Format("{0}:{1:D2}", timeSpan.Minutes, timeSpan.Seconds);
		}
	}

	public static DateTime LastXpWatchTime { get; private set; }

	private void Awake()
	{
		Inst = this;
	}

	public void ToggleButtonHierarchy(bool _isMultiplayer)
	{
		timeBoostHierarchy.SetActive(!_isMultiplayer);
		xpBoostHierarchy.SetActive(_isMultiplayer);
	}

	public void AdWatchOfferXPBoost()
	{
		// Does nothing while any popup is open, so offers never stack.
		if (PopupWindowUI.instance.gameObject.activeInHierarchy)
		{
			return;
		}
		if (!Heyzap.HZIncentivizedAd.IsAvailable())
		{
			// The game was not paused on this path, so the confirm callback only unpauses as a
			// precaution.
			PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Sorry", null, "Ad not currently available", string.Empty, PopupWindowContainer.PopupIDs.SingleOption, delegate
			{
				HtrGame.Paused = false;
			}, null));
		}
		else
		{
			HtrGame.Paused = true;
			// Reset per offer so the accept handler runs at most once for it.
			accepted = false;
			PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Gain XP", "Double Xp"), null, Localisation.Inst.GetLocalisedString("Add 1.5x XP multiplier by watching an ad?", "Double Xp"), string.Empty, PopupWindowContainer.PopupIDs.BoostEXP, AdWatchAcceptXPBoost, delegate
			{
				HtrGame.Paused = false;
			}));
		}
	}

	/// <summary>
	/// Shared by both boost offers.
	/// </summary>
	private bool accepted;

	public void AdWatchAcceptXPBoost()
	{
		if (accepted)
		{
			return;
		}
		AudioController.PauseCategory("Music_Game", 0);
		accepted = true;
		// Both boosts go through this same handler call, differing only in the success callback.
		AdHandler.Inst.AcceptBonusXpOffer(AdWatchSuccessXPBoost);
	}

	public void AdWatchSuccessXPBoost()
	{
		Analytics.CustomEvent("doubleScoreRewardedAd", new Dictionary<string, object>());
		LastXpWatchTime = DateTime.Now;
		HtrGame.Paused = false;
		PanelManager.Instance.DisableScreen(PanelID.DoubleXP);
	}

	public void AdWatchOfferTimeBoost()
	{
		if (PopupWindowUI.instance.gameObject.activeInHierarchy)
		{
			return;
		}
		HtrGame.Paused = true;
		accepted = false;
		PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(Localisation.Inst.GetLocalisedString("Gain Time", "Double Xp"), null, Localisation.Inst.GetLocalisedString("Gain 10 seconds by watching an ad?", "Double Xp"), string.Empty, PopupWindowContainer.PopupIDs.Default, AdWatchAcceptTimeBoost, delegate
		{
			HtrGame.Paused = false;
		}));
	}

	public void AdWatchAcceptTimeBoost()
	{
		if (accepted)
		{
			return;
		}
		AudioController.PauseCategory("Music_Game", 0);
		accepted = true;
		AdHandler.Inst.AcceptBonusXpOffer(AdWatchSuccessTimeBoost);
	}

	public void AdWatchSuccessTimeBoost()
	{
		Analytics.CustomEvent("doubleScoreRewardedAd", new Dictionary<string, object>());
		// Assigned rather than added, so repeat watches do not stack time.
		ExtraTime = RemoteSync.RewardedAdExtraTime;
		HtrGame.Paused = false;
		// The countdown is cancelled before the transition to the game.
		HtrGame.Inst.CancelCountdown();
		PanelManager.Instance.DisableScreen(PanelID.DoubleXP);
		// start game
		HtrGame.Inst.TransitionToGame(true);
		// game animation
		AnimationField.UpdateUiElement(AnimationField.DataField.RoundTime, "Boosted");
		// game popup
		TextField.UpdateUiElement(TextField.DataField.Status1, "Time Extension");
		AnimationField.UpdateUiElement(AnimationField.DataField.Status, "PopUp");
		// game VO
		VOHandler.Inst.TriggerVO("VO_TimeExtension");
	}
}
