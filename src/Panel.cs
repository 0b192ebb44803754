using UnityEngine;

/// <summary>
/// One UI screen, found by the PanelManager under itself and switched by its id. An Animator on
/// the same object, if any, gets the transition triggers.
/// </summary>
public class Panel : MonoBehaviour
{
    public PanelID id;
    [Tooltip("Screen NavigateBack returns to; none just closes this one.")]
    public Panel backPanel;

    /// <summary>
    /// "Off" hides the screen; any other trigger shows it and passes the trigger to its Animator,
    /// e.g. "On" or an idle-state change on a screen that is already up.
    /// </summary>
    public void Transition(string trigger)
    {
        if (trigger == "Off")
        {
            gameObject.SetActive(false);
            return;
        }
        gameObject.SetActive(true);
        Animator anim = GetComponent<Animator>();
        if (anim)
            anim.SetTrigger(trigger);
    }

    /// <summary>
    /// Closes this screen and brings back the one it was opened from.
    /// </summary>
    public void NavigateBack()
    {
        Transition("Off");
        if (backPanel)
            backPanel.Transition("On");
    }
}
