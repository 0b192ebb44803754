/*
 * Passes a car's entry into a boost zone's start or end marker, and its exit from a start marker,
 * on to the HtrPlayer that owns the touching collider.
 */
using UnityEngine;

/// <summary>
/// Start or end marker of a boost zone.
/// </summary>
public class BoostTrigger : TrackTrigger
{
    public Type type;

    void OnTriggerEnter(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        if (!player)
            return;
        if (type == Type.Start)
            player.BoostStartEnter();
        else
            player.BoostEndEnter();
    }

    void OnTriggerExit(Collider other)
    {
        HtrPlayer player = other.GetComponentInParent<HtrPlayer>();
        // Leaving an end marker calls nothing on the player.
        if (player && type == Type.Start)
            player.BoostStartExit();
    }
}
