/*
 * Holds only a Start/End enum nested in an otherwise empty MonoBehaviour.
 */
using UnityEngine;
using UnityEngine.Analytics;

public class TrackTrigger : MonoBehaviour {

    public enum Type
    {
        Start,
        End
    }
}
