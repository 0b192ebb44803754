using UnityEngine;
using UnityEngine.UI;

public class UI_PlayerLevelUp : MonoBehaviour
{
   
    /// <summary>
    /// Goes to the unlock screen only when a reward code is pending. Otherwise the level-up screen
    /// stays.
    /// </summary>
    public void CheckUnlock()
    {
        Debug.Log("PlayerLevelUp Unlock called");
        // if there is a item unlocked, show the unlock screen
        if (!string.IsNullOrEmpty(UI_Unlock.RewardCode))
        {
            PanelManager.Instance.SwitchToScreen(PanelID.PlayerLevelUp, PanelID.Unlock);
        }
    }
}
