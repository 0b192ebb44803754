/*
 * Extension reporting whether an inventory slot is Front, Middle or Back, the body-kit slots.
 */
using UnityEngine;

public static class HtrUtils
{
    public static bool IsBodyKit(this HtrInventory.SlotType slot)
    {
        return slot == HtrInventory.SlotType.Front || slot == HtrInventory.SlotType.Middle || slot == HtrInventory.SlotType.Back;
    }
}
