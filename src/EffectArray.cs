/*
 * Switches a set of follow effects between numbered states, each owning particle systems and trail
 * renderers. On each switch it stops the current particles, detaches trails the new state lacks
 * and records their parent and local position, then plays the new particles and reattaches the new
 * trails at any recorded position.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class EffectArray : MonoBehaviour
{
    [Serializable]
    public struct PfxArray
    {
        public ParticleSystem[] pfx;
    }

    [Serializable]
    public struct TrailArray
    {
        public List<TrailRenderer> trails;
    }

    public enum TrailEffectState
    {
        Driving,
        Drifting,
        ComboDriving,
        ComboDrifting,
        Off
    }

    public class OriginalOffsetData
    {
        public Transform parent;
        public Vector3 offset;
    }

    [SerializeField]
    private PfxArray[] pfxSets;

    [SerializeField]
    private TrailArray[] trailSets;

    /// <summary>
    /// Starts at 0, so the first switch stops set 0; the five enum values need pfxSets and
    /// trailSets to have at least five entries each.
    /// </summary>
    private int currentState;

    /// <summary>
    /// The outer index is the set and the inner index is the trail's position in that set's list;
    /// it stays null until a trail is first detached.
    /// </summary>
    private OriginalOffsetData[][] originalOffsets;

    public void SetState(TrailEffectState state)
    {
        SetState((int)state);
    }

    public void SetState(int state)
    {
        // With this flag set the object is hidden and currentState is left unchanged.
        if (HtrDebug.Inst.disableFollowFx)
        {
            gameObject.SetActive(false);
            return;
        }
        for (int i = 0; i < pfxSets[currentState].pfx.Length; i++)
        {
            pfxSets[currentState].pfx[i].Stop();
        }
        for (int j = 0; j < trailSets[currentState].trails.Count; j++)
        {
            // Trails that the new set shares stay attached, while the others are unparented and
            // stay where they are in world space.
            if (!trailSets[state].trails.Contains(trailSets[currentState].trails[j]))
            {
                StoreOffsetData(currentState, j, trailSets[currentState].trails[j].transform);
                trailSets[currentState].trails[j].transform.SetParent(null);
            }
        }
        currentState = state;
        for (int k = 0; k < pfxSets[currentState].pfx.Length; k++)
        {
            pfxSets[currentState].pfx[k].gameObject.SetActive(true);
            pfxSets[currentState].pfx[k].Play();
        }
        for (int l = 0; l < trailSets[currentState].trails.Count; l++)
        {
            trailSets[currentState].trails[l].gameObject.SetActive(true);
            // This is null if nothing was recorded for this set, and then the trail keeps its
            // current transform.
            OriginalOffsetData offsetData = GetOffsetData(currentState, l);
            if (offsetData != null)
            {
                trailSets[currentState].trails[l].transform.SetParent(offsetData.parent);
                trailSets[currentState].trails[l].transform.localPosition = offsetData.offset;
            }
            trailSets[currentState].trails[l].enabled = true;
        }
    }

    /// <summary>
    /// The offset is recorded under every set that holds the trail, so entering any of them
    /// brings it back, not only the set it left.
    /// </summary>
    private void StoreOffsetData(int state, int trail, Transform t)
    {
        OriginalOffsetData originalOffsetData = new OriginalOffsetData();
        originalOffsetData.parent = t.parent;
        originalOffsetData.offset = t.localPosition;
        if (originalOffsets == null)
        {
            originalOffsets = new OriginalOffsetData[trailSets.Length][];
        }
        TrailRenderer trailRenderer = trailSets[state].trails[trail];
        for (int s = 0; s < trailSets.Length; s++)
        {
            // For example, a trail at index 2 of set 0 and index 0 of set 3 gets the same record
            // in both sets, while sets without it return -1.
            int index = trailSets[s].trails.IndexOf(trailRenderer);
            if (index < 0)
                continue;
            if (originalOffsets[s] == null)
            {
                originalOffsets[s] = new OriginalOffsetData[trailSets[s].trails.Count];
            }
            originalOffsets[s][index] = originalOffsetData;
        }
    }

    private OriginalOffsetData GetOffsetData(int state, int trail)
    {
        if (originalOffsets != null && originalOffsets[state] != null)
        {
            return originalOffsets[state][trail];
        }
        return null;
    }
}
