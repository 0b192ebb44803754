/*
 * Hands out loot-box rewards and keeps all unlock progress in PlayerPrefs. Box types wait in a
 * comma-separated queue string, and GetReward takes the head of that queue. The first five boxes
 * return fixed codes. Later boxes either pay a car owed by level or roll weighted slots. Cars,
 * paints and rims unlock in order through stored cursors, while other slots pick a random locked
 * item by rarity. GetCar and GetItem set the isCar field that GetReward reports back.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class HtrGatcha : MonoSingleton<HtrGatcha>
{
    public static List<float> SlotProbabilities { get; set; }
    public static int InitiallyUnlockedPaints { get; set; }
    public static int InitiallyUnlockedRims { get; set; }

    public static int S_BoxesUnlocked { get { return PlayerPrefs.GetInt("S_BoxesUnlocked", 0); } set { PlayerPrefs.SetInt("S_BoxesUnlocked", value); } }
    public static int S_CurrentCarUnlock { get { return PlayerPrefs.GetInt("S_CurrentCarUnlock", 0); } set { PlayerPrefs.SetInt("S_CurrentCarUnlock", value); } }
    /// <summary>
    /// The paint cursor defaults to InitiallyUnlockedPaints, so the first paint given is the entry
    /// at that index. InitiallyUnlockedPaints must be set before the first read, or the default is
    /// 0.
    /// </summary>
    public static int S_CurrentPaintUnlock { get { return PlayerPrefs.GetInt("S_CurrentPaintUnlock", InitiallyUnlockedPaints); } set { PlayerPrefs.SetInt("S_CurrentPaintUnlock", value); } }
    public static int S_CurrentRimUnlock { get { return PlayerPrefs.GetInt("S_CurrentRimUnlock", InitiallyUnlockedRims + 1); } set { PlayerPrefs.SetInt("S_CurrentRimUnlock", value); } }
    public static string S_FirstCarUnlocked { get { return PlayerPrefs.GetString("S_FirstCarUnlocked"); } set { PlayerPrefs.SetString("S_FirstCarUnlocked", value); } }
    public static int S_CurrentForcedCarReward { get { return PlayerPrefs.GetInt("S_CurrentForcedCarReward", 0); } set { PlayerPrefs.SetInt("S_CurrentForcedCarReward", value); } }
    public static int S_ForcedCarRewardsAwarded { get { return PlayerPrefs.GetInt("S_ForcedCarRewardsAwarded", 0); } set { PlayerPrefs.SetInt("S_ForcedCarRewardsAwarded", value); } }

    /// <summary>
    /// Holds box types as ints with trailing commas; for example, adding Paid then Free to an empty
    /// list gives "1,0,". Leading commas are trimmed on both read and write, so the first split
    /// piece is always the queue head.
    /// </summary>
    private static string S_PendingBoxList { get { return PlayerPrefs.GetString("S_PendingBoxList", string.Empty).TrimStart(','); } set { PlayerPrefs.SetString("S_PendingBoxList", value.TrimStart(',')); } }
    public enum BoxType { Free, Paid, Rare, Epic, NoCar }

    public static void AddPendingBox(BoxType type)
    {
        S_PendingBoxList += (int)type + ",";
    }

    public static BoxType GetNextPendingBox()
    {
        var split = S_PendingBoxList.Split(',');
        // An empty queue splits to a single empty piece and yields Free (0) rather than failing to
        // parse.
        return (BoxType)(split[0] == string.Empty ? 0 : int.Parse(split[0]));
    }

    public static void ConsumeNextPendingBox()
    {
        // Drops the head and rebuilds the rest, skipping empty pieces; for example, "1,0," splits
        // to ["1","0",""] and becomes "0,".
        var split = S_PendingBoxList.Split(',');
        var temp = string.Empty;

        for (var i = 1; i < split.Length; i++)
            if (split[i] != string.Empty)
                temp += split[i] + ',';

        S_PendingBoxList = temp;
    }

    public static bool PendingBoxes
    {
        get
        {
            var split = S_PendingBoxList.Split(',');
            // Split never returns an empty array, so the result depends only on whether the head
            // piece is non-empty.
            return split.Length > 0 && split[0] != string.Empty;
        }
    }


    public void Start()
    {
        // Re-marks as unlocked the first S_CurrentCarUnlock cars, in CarLookup value order, which
        // is the same order GetCar walks.
        var cars = new List<HtrInventory.Car>(HtrInventory.CarLookup.Values);

        for(int i = 0; i < S_CurrentCarUnlock; i++)
        {
            if (!cars[i].S_Unlocked)
                cars[i].S_Unlocked = true;
        }
    }

    /// <summary>
    /// Weights used to pick the starting rarity for item slots in boxes that are not Rare, Epic or
    /// NoCar.
    /// </summary>
    public float[] carRarityProbabilities;
    private bool isCar;

    /// <summary>
    /// Built fresh in GetReward's rolling branch before any GetItem call; GetItem's default branch
    /// searches this list.
    /// </summary>
    private List<HtrInventory.Item> shuffledItems; 
    private BoxType currentBoxType;

    public string GetReward(out bool _isCar)
    {
        // Incremented before the switch, so case 1 is the first box ever opened. The queued box is
        // consumed even when a scripted reward is returned.
        S_BoxesUnlocked++;

        if (HtrGame.S_Level >= RemoteSync.RateMeLevel && !UI_Unlock.S_RateMeShown)
            UI_Unlock.ShowRateMe = true;

        // The FPP prompt is not raised in the same call that raises the rate-me prompt.
        if (HtrGame.S_Level >= RemoteSync.FppLevel && !HtrStore.S_FppBought && !HtrStore.S_FppShown && !UI_Unlock.ShowRateMe)
            UI_Unlock.ShowFpp = true;

        currentBoxType = GetNextPendingBox();
        ConsumeNextPendingBox();

        switch (S_BoxesUnlocked)
        {
            case 1:
                _isCar = false;
                UI_Unlock.reRollingBlocked = true;
                return "B05";
            case 2:
                _isCar = false;
                UI_Unlock.reRollingBlocked = true;
                return "M05";
            case 3:
                _isCar = false;
                UI_Unlock.reRollingBlocked = true;
                return "F05";
            case 4:
                _isCar = true;
                UI_Unlock.reRollingBlocked = true;
                return "C01";
            case 5:
                _isCar = false;
                UI_Unlock.reRollingBlocked = true;
                return "R02-8";
            default:

                string result = null;

                // Advances at most once per call, and only when the level exactly equals the next
                // unlock level. For example, with levels [3,7] at level 3, the cursor goes 0→1
                // while zero have been awarded, so one car is owed.
                if (S_CurrentForcedCarReward < RemoteSync.CarUnlockLevels.Count && HtrGame.S_Level == RemoteSync.CarUnlockLevels[S_CurrentForcedCarReward])
                    S_CurrentForcedCarReward++;            

                // A forced car owed but not yet given is paid out only from a Free box, and only
                // while a car is left to give; else the box rolls as usual.
                if (S_CurrentForcedCarReward > S_ForcedCarRewardsAwarded && currentBoxType == BoxType.Free && (result = GetCar()) != null)
                {
                    S_ForcedCarRewardsAwarded++;
                    isCar = true;
                    UI_Unlock.reRollingBlocked = true;
                }
                else
                {
                    UI_Unlock.reRollingBlocked = false;

                    shuffledItems = new List<HtrInventory.Item>(HtrInventory.ItemLookup.Values).Shuffled();
                    // Copied so the insert below leaves the shared static list unchanged.
                    var slotProbabilities = new List<float>(SlotProbabilities);

                    // A Free box gets no car slot until the player's level passes the last car
                    // unlock level; NoCar boxes never do. Index 0 is the car slot, so the other slot
                    // weights move up by one.
                    if (currentBoxType != BoxType.Free || HtrGame.S_Level > RemoteSync.CarUnlockLevels.Last())
                    {
                        if (currentBoxType != BoxType.NoCar)
                        {
                            var carChance = currentBoxType == BoxType.Paid ? RemoteSync.CarChancePaid : RemoteSync.CarChanceRegular;

                            slotProbabilities.InsertProbabilityAndScaleOthers(0, carChance);
                        }
                        else
                            slotProbabilities.Insert(0, 0f);
                    }
                    else
                        slotProbabilities.Insert(0, 0f);

                    // Each slot is tried in weighted random order until one still has something to
                    // give. If every slot is exhausted, result stays null.
                    var slotOrder = new List<float>(slotProbabilities).WeightedShuffledIndicies();

                    for (var i = 0; i < slotOrder.Count && result == null; i++)
                    {
                        // The list index is cast straight to SlotType, so the weight positions
                        // must match SlotType values.
                        var slot = (HtrInventory.SlotType)slotOrder[i];
                        result = slot == HtrInventory.SlotType.Car ? GetCar() : GetItem(slot);
                    }
                }

                // Reports the flag left by the last GetCar or GetItem call made.
                _isCar = isCar;
                return result;
        }
    }

    private string GetCar()
    {
        isCar = true;

        var cars = new List<HtrInventory.Car>(HtrInventory.CarLookup.Values);

        // Skips cars already unlocked or marked specialUnlock; each cursor move is persisted at
        // once.
        while (S_CurrentCarUnlock < cars.Count && (cars[S_CurrentCarUnlock].S_Unlocked || cars[S_CurrentCarUnlock].specialUnlock))
            S_CurrentCarUnlock++;

        // Returns the found car and moves the cursor past it, or null once every car has been
        // passed.
        return S_CurrentCarUnlock < cars.Count ? cars[S_CurrentCarUnlock++].code : null;
    }

    string GetItem(HtrInventory.SlotType slot)
    {
        isCar = false;

        switch (slot)
        {
            case HtrInventory.SlotType.Paint:
                return S_CurrentPaintUnlock < HtrInventory.ItemGroups[slot].Count ? HtrInventory.ItemGroups[slot][S_CurrentPaintUnlock++].code : null;
            case HtrInventory.SlotType.Rims:
                if (S_CurrentRimUnlock < HtrInventory.ItemGroups[slot].Count)
                {
                    var result = HtrInventory.ItemGroups[slot][S_CurrentRimUnlock].code;
                    // Advances by the number of rim decal tints; for example, with 3 tints the
                    // cursor goes from 4 to 7, so one rim is given per group of entries.
                    S_CurrentRimUnlock += HtrInventory.Inst.rimDecalTints.Length;
                    return result;
                }
                else
                    return null;
            default:
                var rarityStart = 0;

                if (currentBoxType == BoxType.Rare)
                    rarityStart = (int)HtrInventory.Rarity.Rare;
                else if (currentBoxType == BoxType.Epic)
                    rarityStart = (int)HtrInventory.Rarity.Epic;
                else if (currentBoxType != BoxType.NoCar)
                    rarityStart = CustUtils.GetWeightedRandomIndex(carRarityProbabilities);

                string itemCode = null;

                // Searches from the starting rarity up to the last one, then falls back downward.
                // For example, with four rarities and a start of 2, the order is 2, 3, 1, 0.
                for (int i = rarityStart; i < System.Enum.GetValues(typeof(HtrInventory.Rarity)).Length; i++)
                    if ((itemCode = GetItemCodeForRarity(shuffledItems, (HtrInventory.Rarity)i, slot)) != null)
                        return itemCode;

                for (int i = rarityStart - 1; i >= 0; i--)
                    if ((itemCode = GetItemCodeForRarity(shuffledItems, (HtrInventory.Rarity)i, slot)) != null)
                        return itemCode;

                return null;
        }
    }

    private string GetItemCodeForRarity(List<HtrInventory.Item> items, HtrInventory.Rarity rarity, HtrInventory.SlotType slot)
    {
        // Because the list is shuffled, the first locked match is a random item. Body-kit items
        // also need their corresponding car to be unlocked.
        for (var i = 0; i < items.Count; i++)
            if (items[i].rarity == rarity && !items[i].S_Unlocked && items[i].slot == slot && (!slot.IsBodyKit() || HtrInventory.CarLookup[items[i].correspondingCarCode].S_Unlocked))
                return items[i].code;

        return null;
    }

    public void OpenBoxes()
    {
        // The unlock panel opens only when CheckReward reports that a reward is ready.
        if (UI_Unlock.Inst.CheckReward())
        {
            PanelManager.Instance.Transition(PanelID.Unlock, "On");
            UI_Unlock.Inst.InitUnlock();
        }
    }
}
