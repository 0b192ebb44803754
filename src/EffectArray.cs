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
    private EffectArray.PfxArray[] pfxSets;

    [SerializeField]
    private EffectArray.TrailArray[] trailSets;

    private int currentState;

    private EffectArray.OriginalOffsetData[][] originalOffsets;

    public void SetState(EffectArray.TrailEffectState state)
    {
        this.SetState((int)state);
    }

    public void SetState(int state)
    {
        // With the debug switch set, the whole object is hidden and no state change happens.
        if (HtrDebug.Inst.disableFollowFx)
        {
            base.gameObject.SetActive(false);
            return;
        }
        // Particles of the outgoing set are only stopped, not deactivated, so live particles can
        // finish.
        for (int i = 0; i < this.pfxSets[this.currentState].pfx.Length; i++)
        {
            this.pfxSets[this.currentState].pfx[i].Stop();
        }
        for (int j = 0; j < this.trailSets[this.currentState].trails.Count; j++)
        {
            // A trail shared with the target set stays parented, so only trails leaving the set
            // are detached and have their offsets recorded.
            if (!this.trailSets[state].trails.Contains(this.trailSets[this.currentState].trails[j]))
            {
                this.StoreOffsetData(this.currentState, j, this.trailSets[this.currentState].trails[j].transform);
                // Unparenting leaves the trail in world space so its tail can fade in place
                // instead of moving with the car.
                this.trailSets[this.currentState].trails[j].transform.SetParent(null);
            }
        }
        // The state must change only after the old sets are handled; both loops above index the
        // previous state.
        this.currentState = state;
        for (int k = 0; k < this.pfxSets[this.currentState].pfx.Length; k++)
        {
            this.pfxSets[this.currentState].pfx[k].gameObject.SetActive(true);
            this.pfxSets[this.currentState].pfx[k].Play();
        }
        for (int l = 0; l < this.trailSets[this.currentState].trails.Count; l++)
        {
            this.trailSets[this.currentState].trails[l].gameObject.SetActive(true);
            EffectArray.OriginalOffsetData offsetData = this.GetOffsetData(this.currentState, l);
            // Null means this trail was never detached, so it is still under its parent and needs
            // no restore.
            if (offsetData != null)
            {
                this.trailSets[this.currentState].trails[l].transform.SetParent(offsetData.parent);
                this.trailSets[this.currentState].trails[l].transform.localPosition = offsetData.offset;
            }
            this.trailSets[this.currentState].trails[l].enabled = true;
        }
    }

    /// <summary>
    /// The offset is recorded under every set that holds the trail, so entering any of them
    /// brings it back, not only the set it left.
    /// </summary>
    private void StoreOffsetData(int state, int trail, Transform t)
    {
        EffectArray.OriginalOffsetData originalOffsetData = new EffectArray.OriginalOffsetData();
        originalOffsetData.parent = t.parent;
        originalOffsetData.offset = t.localPosition;
        if (this.originalOffsets == null)
        {
            // Arrays are created lazily per state, sized from the serialized sets; a state whose
            // trails never left stays null.
            this.originalOffsets = new EffectArray.OriginalOffsetData[this.trailSets.Length][];
        }
        TrailRenderer trailRenderer = this.trailSets[state].trails[trail];
        for (int s = 0; s < this.trailSets.Length; s++)
        {
            int index = this.trailSets[s].trails.IndexOf(trailRenderer);
            if (index < 0)
                continue;
            if (this.originalOffsets[s] == null)
            {
                this.originalOffsets[s] = new EffectArray.OriginalOffsetData[this.trailSets[s].trails.Count];
            }
            this.originalOffsets[s][index] = originalOffsetData;
        }
    }

    private EffectArray.OriginalOffsetData GetOffsetData(int state, int trail)
    {
        if (this.originalOffsets != null && this.originalOffsets[state] != null)
        {
            return this.originalOffsets[state][trail];
        }
        return null;
    }
}
