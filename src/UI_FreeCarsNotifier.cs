/*
 * Toggles the free-cars screen through its static instance.
 */
using UnityEngine;

public class UI_FreeCarsNotifier : MonoBehaviour
{
    public void SetFreeCarsScreenEnabled(bool _enable)
    {
        UI_FreeCars.Inst.gameObject.SetActive(_enable);
    }
}
