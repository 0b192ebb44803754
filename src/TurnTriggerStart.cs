using UnityEngine;

/// <summary>
/// Start zone of a turn: the player entering it may begin a drift in the turn's direction, and
/// leaving it without one fails the turn.
/// </summary>
public class TurnTriggerStart : TrackTrigger
{
    public bool rightTurn;

    void OnTriggerEnter(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TurnStartEnter(this);
    }

    void OnTriggerExit(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (player)
            player.TurnStartExit();
    }
}
