/*
 * Holds inspector debug toggles and lets a tester cycle the selected car and items. curCar and
 * curItems keep one running index per slot, and Start sizes curItems to the number of SlotType
 * values. Each cycle advances the index with wrap-around until it finds an unlocked entry, applies
 * the selection to the inventory, and logs the resulting multipliers when log is set. Queued debug
 * messages are shown one at a time through ShowNextDebugMsg.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

public class HtrDebug : MonoSingleton<HtrDebug>
{
    public bool log;
    public float extraScoreMultiplier = 1;
    public bool useCsvData;
    public TextAsset playerCsv;
    public bool dontSortItems;
    public bool trailerMode;
    public bool autoPlay;
    public bool unlockAllCars;
    public bool unlockAllItems;
    public bool disableFtue;
    public bool disableTrails;
    public bool disableCarLights;
    public bool disableFollowFx;
    public bool disableHud;
    public bool disableProps;
    public bool disablePfx;
    public bool disableSkybox;
    public float timeSlowScale;
    public float timeFastScale;
    public bool drawSplineInScene;
    public GameObject trailOverride;
    public GameObject popupText;

    private int curCar;
    private int[] curItems;
    private Queue<string> infoQueue;

    private void Start()
    {
        infoQueue = new Queue<string>();

        curCar = 0;
        curItems = new int[Enum.GetValues(typeof(HtrInventory.SlotType)).Length];

        for (int i = 0; i < curItems.Length; i++)
        {
            curItems[i] = 0;
        }
    }

    private void Update()
    {
    }

    public void CycleCar()
    {
        List<HtrInventory.Car> cars = new List<HtrInventory.Car>(HtrInventory.CarLookup.Values);
        HtrInventory.Car curSelectedCar;
        do
        {
            // Cars are taken in the order of CarLookup's values. S_SelectedCar is set on every
            // step, so it ends on the first unlocked car after the current one.
            curCar = (curCar + 1) % HtrInventory.CarLookup.Count;
            curSelectedCar = cars[curCar];
            HtrInventory.S_SelectedCar = curSelectedCar;
        }while(!curSelectedCar.S_Unlocked);
        
        // The player car is respawned under the garage's car parent so the new selection becomes
        // visible.
        HtrGame.Inst.SpawnPlayer(Garage.Inst.carParent);

        if (HtrDebug.Inst.log)
        {
            Debug.Log("Speed x" + HtrInventory.SpeedMultiplier + ", TriggerSize " + HtrInventory.ExtraTime + ", Score x" +
                      HtrInventory.ScoreMultiplier);
        }
    }

    public void CycleItem(int slotIndex)
    {
        CycleItem((HtrInventory.SlotType)slotIndex);
    }

    public void CycleItem(HtrInventory.SlotType slot)
    {
        // The car slot is handled by CycleCar, since cars are not kept in ItemGroups.
        if (slot == HtrInventory.SlotType.Car)
        {
            CycleCar();
            return;
        }

        List<HtrInventory.Item> items;
        do
        {
            items = HtrInventory.ItemGroups[slot];
            curItems[(int) slot] = ((curItems[(int) slot] + 1) % HtrInventory.ItemGroups[slot].Count);
        } while (!items[curItems[(int) slot]].S_Unlocked || !HtrInventory.ItemGroups[slot][curItems[(int) slot]].correspondingCarCode.EqualsAnyOf(null, string.Empty, HtrInventory.S_SelectedCar.code));

        HtrInventory.S_SelectedCar.SelectItem(HtrInventory.ItemGroups[slot][curItems[(int) slot]].code);
        // After the selection changes, the inventory attributes are recomputed and the car is
        // updated, so the logged multipliers reflect the new item.
        HtrInventory.Inst.SetInventoryAttributes(true);
        HtrInventory.Inst.UpdateCar(null, null);
        if (HtrDebug.Inst.log)
        {
            Debug.Log("Speed x" + HtrInventory.SpeedMultiplier + ", TriggerSize " + HtrInventory.ExtraTime + ", Score x" +
                      HtrInventory.ScoreMultiplier);
        }
    }

    /// <summary>
    /// Shows one queued message per call, returning false when the queue is empty so the caller
    /// knows there was nothing left.
    /// </summary>
    public bool ShowNextDebugMsg()
    {
        if (infoQueue.Count > 0)
        {
            UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.DebugInfo,
                infoQueue.Dequeue());
            return true;
        }
        return false;
    }
}
