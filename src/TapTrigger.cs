using UnityEngine;

/// <summary>
/// One zone of a tap section: the player must tap while inside it. The last zone of a section
/// ends the section, and may boost the car when the section succeeded.
/// </summary>
public class TapTrigger : TrackTrigger
{
    public bool lastInSection;
    public bool triggerBoost;

    void OnTriggerEnter(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TapTriggerEnter(lastInSection, triggerBoost);
    }

    void OnTriggerExit(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TapTriggerExit(lastInSection);
    }
}
