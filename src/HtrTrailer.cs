/*
 * Drives trailer mode, which is on when the debug flag is set or the game is in the Trailer state.
 * CheckTrailerModeStart runs two repeating loops, each at its own interval. One dresses the car
 * from the next colour scheme, and the other moves the environment on to the next one.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HtrTrailer : MonoSingleton<HtrTrailer> {

    public float trailerTime;
    public float trailerCarRandomiseInterval;
    public float trailerEnvironmentCycleInterval;
    public float trailerEnvironmentCycleTime;
    public float trailerTrackDestroyTime;
    public float trailerRotationSpeed;
    public ColorSchemeCollection colorSchemeCollection;
    Queue<ColorSchemeCollection.ColorScheme> shuffledSchemes;

    public static bool Active { get { return HtrDebug.Inst.trailerMode || HtrGame.CurrentState == HtrGame.State.Trailer; } }

    IEnumerator trailerRandomiseIe;
    IEnumerator trailerCarRandomiseIe;

    public void RandomiseCar(ColorSchemeCollection.ColorScheme scheme = null)
    {
        // Does nothing outside trailer mode, so the selected car stays as it is.
        if (!Active)
            return;
        // With no scheme every slot is random; with one, paint comes from the scheme and the rims
        // and decals take the scheme's tint indexes.
        if(scheme == null)
            RandomiseItem(HtrInventory.SlotType.Paint);
        else
        {
            HtrInventory.S_SelectedCar.SelectItem(scheme.paintCode);
        }
        RandomiseItem(HtrInventory.SlotType.Rims, scheme == null ? -1 : scheme.rimTint);
        RandomiseItem(HtrInventory.SlotType.Decal, scheme == null ? -1 : scheme.decalTint);
        RandomiseItem(HtrInventory.SlotType.Trail);
        RandomiseItem(HtrInventory.SlotType.Front);
        RandomiseItem(HtrInventory.SlotType.Middle);
        RandomiseItem(HtrInventory.SlotType.Back);

        // Applies all selections to the car once, after every slot is set.
        HtrInventory.Inst.UpdateCar(null, null);
    }

    public void RandomiseItem(HtrInventory.SlotType slot, int tintIndex = -1)
    {
        // Int Random.Range excludes the upper bound, so any item in the slot can be picked; the
        // slot needs at least one item.
        int index = Random.Range(0, HtrInventory.ItemGroups[slot].Count);
        // A tint index picks that variant from the chosen item's Collection, e.g. tint 2 gives the
        // third variant of the random rim.
        HtrInventory.Item item = tintIndex == -1 ? HtrInventory.ItemGroups[slot][index] : HtrInventory.ItemGroups[slot][index].Collection[tintIndex];
        HtrInventory.S_SelectedCar.SelectItem(item.code);
    }

    public ColorSchemeCollection.ColorScheme GetNextColorScheme()
    {
        // Returns null when no collection is set, which RandomiseCar treats as fully random.
        if (!colorSchemeCollection)
            return null;
        // Deals schemes like a shuffled deck: with three schemes, calls one to three return each
        // once, and the fourth reshuffles.
        if (shuffledSchemes == null || shuffledSchemes.Count == 0)
        {
            shuffledSchemes = new Queue<ColorSchemeCollection.ColorScheme>(colorSchemeCollection.schemes.Shuffled());
        }
        return shuffledSchemes.Dequeue();
    }

    public void CheckTrailerModeStart()
    {
        if (trailerRandomiseIe != null)
            StopCoroutine(trailerRandomiseIe);
        if (trailerCarRandomiseIe != null)
            StopCoroutine(trailerCarRandomiseIe);
        // Each loop has its own field, so the next call stops both.
        StartCoroutine(trailerCarRandomiseIe = CustUtils.RepeatIntervalTilCondition(trailerCarRandomiseInterval, null, () => {
            RandomiseCar(GetNextColorScheme());
        }, null, false));
        StartCoroutine(trailerRandomiseIe = CustUtils.RepeatIntervalTilCondition(trailerEnvironmentCycleInterval, null, HtrEnvironment.Inst.TransitionToNext, null, false));
    }
}
