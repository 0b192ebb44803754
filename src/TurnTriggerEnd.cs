using UnityEngine;

/// <summary>
/// End zone of a turn: the drift has to be released while the player is inside it.
/// </summary>
public class TurnTriggerEnd : TrackTrigger
{
    void OnTriggerEnter(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TurnEndEnter(this);
    }

    void OnTriggerExit(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TurnEndExit();
    }
}
