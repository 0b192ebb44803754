/*
 * Grants in-app products and keeps each purchase flag and the limited-offer timer in PlayerPrefs,
 * so they survive restarts. Start begins the offer timer on first launch. CheckFppResurface
 * restarts it once at level 12. Update shows the remaining time while the game is paused or in the
 * Eor state, and hides the offer button when the time runs out. AwardProduct maps a product code
 * to its grants and then refreshes the buttons; UpdateButtons sets button visibility and price
 * labels from the flags and Purchaser prices, and runs again on each enable.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class HtrStore : MonoSingleton<HtrStore>{

    [Serializable]
    public struct BoxProduct
    {
        public string code;
        public int boxesAwarded;
    }

    public float paidScoreMultiplier;
    public float fppTimeLimitHours;
    public string[] fppItems;
    public int fppLootBoxes;
    public string fppCode;
    public string doubleXpcode;
    public string noAdsCode;
    /// <summary>
    /// An entry's index picks its price label: entry 0 feeds BoxProductPrice1, entry 1 feeds
    /// BoxProductPrice2, and so on.
    /// </summary>
    public BoxProduct[] boxProducts;

    /// <summary>
    /// Each flag is stored as an int of 0 or 1 under its own PlayerPrefs key, and a missing key
    /// reads as false; only this class can set the purchase flags.
    /// </summary>
    public static bool S_FppBought
    {
        get { return PlayerPrefs.GetInt("S_FppBought", 0) == 1; }
        private set { PlayerPrefs.SetInt("S_FppBought", value ? 1 : 0); }
    }

    public static bool S_NoAdsBought
    {
        get { return PlayerPrefs.GetInt("S_NoAdsBought", 0) == 1; }
        private set { PlayerPrefs.SetInt("S_NoAdsBought", value ? 1 : 0); }
    }

    public static bool S_ScoreMultiplierBought
    {
        get { return PlayerPrefs.GetInt("S_ScoreMultiplierBought", 0) == 1; }
        private set { PlayerPrefs.SetInt("S_ScoreMultiplierBought", value ? 1 : 0); }
    }

    public static bool S_FppTimerStarted
    {
        get { return PlayerPrefs.GetInt("S_FppTimerStarted", 0) == 1; }
        private set { PlayerPrefs.SetInt("S_FppTimerStarted", value ? 1 : 0); }
    }

    public static DateTime S_FppTimerStart
    {
        // Stored as the string form of DateTime.ToBinary so Kind survives the round trip; a
        // missing key reads as "0", which FromBinary turns into the zero-tick date.
        get { return DateTime.FromBinary(Convert.ToInt64(PlayerPrefs.GetString("S_FppTimerStart", "0"))); }
        set { PlayerPrefs.SetString("S_FppTimerStart", value.ToBinary().ToString()); }
    }

    public static bool S_FppShown
    {
        get { return PlayerPrefs.GetInt("S_FppShown", 0) == 1; }
        set { PlayerPrefs.SetInt("S_FppShown", value ? 1 : 0); }
    }

    public static bool S_FppResurfaced
    {
        get { return PlayerPrefs.GetInt("S_FppResurfaced", 0) == 1; }
        set { PlayerPrefs.SetInt("S_FppResurfaced", value ? 1 : 0); }
    }


    void Start()
    {
        // Guarded by the persisted flag, so the offer clock starts once, not on every launch.
        if(!S_FppTimerStarted)
        {
            S_FppTimerStart = DateTime.Now;
            S_FppTimerStarted = true;
        }
    }

    void Update()
    {
        if (HtrGame.Paused || HtrGame.CurrentState == HtrGame.State.Eor)
        {
            // Remaining = start + RemoteSync.FppDuration hours − now, e.g. started 2 h 15 m ago
            // with a 48 h duration gives 45:45:00; hours come from TotalHours, so they can exceed
            // 24.
            var timeSinceStart = (S_FppTimerStart + TimeSpan.FromHours(RemoteSync.FppDuration)) - DateTime.Now;
            if (timeSinceStart.TotalSeconds > 0)
            {
                UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FppTimer, string.Format("{0}:{1:D2}:{2:D2}", (int)timeSinceStart.TotalHours, timeSinceStart.Minutes, timeSinceStart.Seconds));
            }
            else
            {
                // UpdateButtons sets this same button from the flags alone.
                UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FppButton, false);
            }
        }
    }

    public void CheckFppResurface()
    {
        // Runs only at level 12, only once, and only for players who haven't bought the offer,
        // giving them a fresh full countdown.
        if (HtrGame.S_Level == 12 && !S_FppResurfaced && !S_FppBought)
        {
            S_FppTimerStart = DateTime.Now;
            S_FppResurfaced = true;
        }
    }

    public void AwardProduct(string id)
    {
        if (id == fppCode)
        {
            S_FppBought = true;
            for (int i = 0; i < fppItems.Length; i++)
            {
                // Car codes are checked first; a code found in neither table is skipped.
                if (HtrInventory.CarLookup.ContainsKey(fppItems[i]))
                {
                    HtrInventory.CarLookup[fppItems[i]].S_Unlocked = true;
                } else if (HtrInventory.ItemLookup.ContainsKey(fppItems[i]))
                {
                    HtrInventory.ItemLookup[fppItems[i]].S_Unlocked = true;
                }
            }
            // The offer bundle also removes ads.
            S_NoAdsBought = true;
            for (int i = 0; i < fppLootBoxes; i++)
            {
                HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Free);
            }
            // The popup is given HtrGatcha's OpenBoxes as its action instead of the boxes being
            // opened here.
            PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo(string.Empty, null, string.Empty, string.Empty, PopupWindowContainer.PopupIDs.FppPurchased, MonoSingleton<HtrGatcha>.Inst.OpenBoxes, null));
        } else if(id == doubleXpcode)
        {
            S_ScoreMultiplierBought = true;
        } else if(id == noAdsCode)
        {
            S_NoAdsBought = true;
        }
        // Checked for every id, including the codes above; an id matches either the code as
        // written or its lowercase form, e.g. "Box5" or "box5".
        for (int i = 0; i < boxProducts.Length; i++)
        {
            if(id.EqualsAnyOf(boxProducts[i].code, boxProducts[i].code.ToLower()))
            {
                for (int j = 0; j < boxProducts[i].boxesAwarded; j++)
                {
                    HtrGatcha.AddPendingBox(HtrGatcha.BoxType.Free);
                }
                // Opens the boxes at once, unlike the offer bundle, which leaves that to its
                // popup.
                MonoSingleton<HtrGatcha>.Inst.OpenBoxes();
            }
        }
        // Refreshes these buttons on the next frame and the store screen's buttons now.
        StartCoroutine(CustUtils.NextFrame(UpdateButtons));
        UI_Store.Inst.UpdateButtons();
    }

    public void UpdateButtons()
    {
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.StoreButton, UI_Garage.S_GarageNufShown);
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.FppButton, !S_FppBought && S_FppShown);
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.NoAds, !S_NoAdsBought);
        UiHookup<EnableSwitch.DataField, GameObject, bool>.UpdateUiElement(EnableSwitch.DataField.DoubleXp, !S_ScoreMultiplierBought);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FppPrice, Purchaser.Inst.GetPrice(fppCode));
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.DoubleXpPrice, Purchaser.Inst.GetPrice(doubleXpcode));
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.NoAdsPrice, Purchaser.Inst.GetPrice(noAdsCode));
        for (int i = 0; i < boxProducts.Length; i++)
        {
            // Enum.Parse throws if TextField.DataField lacks a member for an entry's number;
            // prices are looked up by lowercase code, matching AwardProduct.
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement((TextField.DataField)Enum.Parse(typeof(TextField.DataField), "BoxProductPrice" + (i + 1)), Purchaser.Inst.GetPrice(boxProducts[i].code.ToLower()));
        }
    }

    void OnEnable()
    {
        UpdateButtons();
    }
}
