using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Switches the UI screens. Every Panel below this object, active or not, is looked up by its id.
/// </summary>
public class PanelManager : MonoBehaviour
{
    public static PanelManager Instance { get; private set; }
    public static Dictionary<PanelID, Panel> PanelLookup = new Dictionary<PanelID, Panel>();

    /// <summary>
    /// The lookup is rebuilt on each scene load, as the static outlives the previous scene's
    /// panels.
    /// </summary>
    void Awake()
    {
        Instance = this;
        PanelLookup = new Dictionary<PanelID, Panel>();
        foreach (Panel panel in GetComponentsInChildren<Panel>(true))
        {
            PanelLookup[panel.id] = panel;
        }
    }

    public void Transition(PanelID id, string trigger)
    {
        PanelLookup[id].Transition(trigger);
    }

    public void SwitchToScreen(PanelID from, PanelID to)
    {
        PanelLookup[from].Transition("Off");
        PanelLookup[to].Transition("On");
    }

    /// <summary>
    /// Shows or hides a screen without any transition animation.
    /// </summary>
    public void EnableScreen(PanelID id)
    {
        PanelLookup[id].gameObject.SetActive(true);
    }

    public void DisableScreen(PanelID id)
    {
        PanelLookup[id].gameObject.SetActive(false);
    }

    public bool IsScreenEnabled(PanelID id)
    {
        return PanelLookup[id].gameObject.activeSelf;
    }

    /// <summary>
    /// Shows the screen with its "On" animation already finished.
    /// </summary>
    public void TurnOnScreenImmediately(PanelID id)
    {
        Panel panel = PanelLookup[id];
        panel.gameObject.SetActive(true);
        Animator anim = panel.GetComponent<Animator>();
        if (anim)
            anim.Play("On", 0, 1f);
    }
}
