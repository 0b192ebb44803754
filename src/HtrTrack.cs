/*
 * Describes one track piece laid along the BezierSpline on the same object: its turn trigger
 * pairs, tap sections, boost triggers and prop anchor points. DirectionValue tells which way the
 * piece bends. SetDifficulty stores a difficulty and resizes the turn triggers. SetBonusTrack
 * swaps which of two turn renderers is shown, and Start applies it once from the player's bonus
 * state.
 */
using System.Collections.Generic;
using UnityEngine;

[RequireComponent(typeof(BezierSpline))]
public class HtrTrack : MonoBehaviour {

    [System.Serializable]
    public struct Turn
    {
        public TurnTriggerStart start;
        public TurnTriggerEnd end;

        public Turn(TurnTriggerStart start, TurnTriggerEnd end)
        {
            this.start = start;
            this.end = end;
        }
    }

    [System.Serializable]
    public struct TapSection
    {
        public List<TapTrigger> triggers;
    }

    public Renderer normalTurns;
    public Renderer bonusTurns;
    public List<Turn> turns;
    public List<TapSection> tapSections;
    public List<BoostTrigger> boostTriggers;
    public bool noFollowProps;
    public bool noOverheadProps;
    public Transform[] propTransformsSpread;
    public Transform[] propTransformsFollowing;
    public int Difficulty { get; private set; }
    /// <summary>
    /// Expresses the start-to-end chord in the frame of the curve's start tangent and returns its
    /// sideways sign: -1, 1, or 0 when nearly straight; e.g. tangent (0,0,1) and chord (5,0,10)
    /// give x = 5, so 1.
    /// </summary>
    public int DirectionValue {
        get
        {
            Vector3 curveDirection = Spline.GetVelocity(0);
            Vector3 carDirection = Spline.GetPoint(1) - Spline.GetPoint(0);

            Vector3 relativeCarDir = Quaternion.Inverse(Quaternion.LookRotation(curveDirection, Vector3.up)) * carDirection;

            if (Mathf.Approximately(relativeCarDir.x, 0))
                return 0;
            if (relativeCarDir.x < 0)
                return -1;
            if (relativeCarDir.x > 0)
                return 1;
            return 0;
        }
    }

    BezierSpline _spline;
    public BezierSpline Spline
    {
        get
        {
            // Cached after the first lookup; RequireComponent keeps the spline present.
            if (_spline)
                return _spline;
            else
                return _spline = GetComponent<BezierSpline>();

        }
    }

    private void Start()
    {
        SetBonusTrack(HtrPlayer.BonusActive);
    }

    public void SetDifficulty(int difficuty)
    {
        Difficulty = difficuty;
        for (int i = 0; i < turns.Count; i++)
        {
            // Width and height are fixed at 7.5; depth is the speed multiplier times the remote
            // base size, e.g. 1.2 × 10 = 12.
            turns[i].start.transform.localScale = new Vector3(15f / 2, 15f / 2, HtrInventory.SpeedMultiplier * RemoteSync.BaseTurnTriggerSize);
            turns[i].end.transform.localScale = new Vector3(15f / 2, 15f / 2, HtrInventory.SpeedMultiplier * RemoteSync.BaseTurnTriggerSize);
        }
    }

    public void SetBonusTrack(bool on)
    {
        normalTurns.enabled = !on;
        bonusTurns.enabled = on;
    }
}
