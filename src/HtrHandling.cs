/*
 * Holds inspector-set drift timing values and a curve for drift transitions.
 */
using UnityEngine;

public class HtrHandling : MonoSingleton<HtrHandling>
{
    public float driftOutTime;
    public float driftOverTime;
    public AnimationCurve driftOverCurve;
    public float driftInTime;

    public float driftSwitchTime;
}
