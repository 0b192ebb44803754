/*
 * Drives the free-cars screen, where watching ads unlocks cars in array order. Each frame, Update
 * unlocks, with a popup, every car whose ad threshold the persisted count has reached. It then
 * picks as current the first locked car whose predecessor is unlocked, and shows each entry as
 * owned, available or locked around it. ButtonPressed uses that index to turn away owned or
 * out-of-order cars, and otherwise starts the free-car ad.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_FreeCars : MonoBehaviour
{
    public FreeCarUi[] freeCars;

    /// <summary>
    /// PlayerPrefs returns 0 when the key is absent.
    /// </summary>
    public static int S_AdsWatched
    {
        get => PlayerPrefs.GetInt("S_AdsWatched");
        set => PlayerPrefs.SetInt("S_AdsWatched", value);
    }

    /// <summary>
    /// Stays -1 when no car qualifies, which makes every entry show as owned.
    /// </summary>
    private int currentButtonIndex;

    public static UI_FreeCars Inst { get; private set; }

    private void Awake()
    {
        Inst = this;
    }

    private void Update()
    {
        // Nothing is done until the car lookup exists.
        if (HtrInventory.CarLookup == null)
        {
            return;
        }
        
        currentButtonIndex = -1;
        for (int i = 0; i < freeCars.Length; i++)
        {
            if (S_AdsWatched >= freeCars[i].adsNeeded && !HtrInventory.CarLookup[freeCars[i].carCode].S_Unlocked)
            {
                HtrInventory.CarLookup[freeCars[i].carCode].S_Unlocked = true;
                PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Car Unlocked!", null, "You have unlocked the [X]!".Replace("[X]", HtrInventory.CarLookup[freeCars[i].carCode].name), string.Empty, PopupWindowContainer.PopupIDs.SingleOption));
            }

            // The first locked car qualifies only when it is entry 0 or its predecessor is
            // unlocked.
            if (currentButtonIndex == -1 && !HtrInventory.CarLookup[freeCars[i].carCode].S_Unlocked)
            {
                if (i == 0 || HtrInventory.CarLookup[freeCars[i - 1].carCode].S_Unlocked)
                {
                    currentButtonIndex = i;
                }
            }
        }

        for (int i = 0; i < freeCars.Length; i++)
        {
            // With the index at 2, entries 0 and 1 show as owned, entry 2 as available and every
            // later entry as locked.
            if (currentButtonIndex > i || currentButtonIndex == -1)
            {
                freeCars[i].availableState.SetActive(false);
                freeCars[i].ownedState.SetActive(true);
                freeCars[i].lockedState.SetActive(false);
            }
            else if (currentButtonIndex < i)
            {
                freeCars[i].availableState.SetActive(false);
                freeCars[i].ownedState.SetActive(false);
                freeCars[i].lockedState.SetActive(true);
            }
            else
            {
                freeCars[i].availableState.SetActive(true);
                freeCars[i].ownedState.SetActive(false);
                freeCars[i].lockedState.SetActive(false);

                // Fill is ads watched over ads needed; 3 of 5 gives 0.6.
                freeCars[i].progressSlider.value = (float)S_AdsWatched / freeCars[i].adsNeeded;
            }

            for (int ii = 0; ii < freeCars[i].watchesRequiredText.Length; ii++)
            {
                freeCars[i].watchesRequiredText[ii].text = freeCars[i].adsNeeded.ToString();
            }
        }

        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FreeCarAdsWatched, S_AdsWatched.ToString());
    }

    public void ButtonPressed(int buttonIndex)
    {
        if (currentButtonIndex > buttonIndex || currentButtonIndex == -1)
        {
            PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Car Unlocked!", null, "This car is already unlocked!", string.Empty, PopupWindowContainer.PopupIDs.SingleOption));
            return;
        }
        else if (currentButtonIndex < buttonIndex)
        {
            PopupWindowUI.instance.PopupOrQueue(new PopupMessageBase.PopupInfo("Not Available!", null, "You must first unlock previous cars!", string.Empty, PopupWindowContainer.PopupIDs.SingleOption));
            return;
        }
        
        AdHandler.Inst.AcceptFreeCarOffer();
    }

    public void AdWatched()
    {
        S_AdsWatched++;
    }

    [System.Serializable]
    public struct FreeCarUi {
        public string carCode;
        public int adsNeeded;
        public GameObject availableState;
        public GameObject ownedState;
        public GameObject lockedState;
        public Text[] watchesRequiredText;
        public Slider progressSlider;
    };
}
