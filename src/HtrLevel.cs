/*
 * Builds the playable road out of track prefabs and keeps it supplied as the player drives. Reset
 * clears the old pieces, then FillLevel calls AddTrack until enough end pieces are laid. AddTrack
 * asks GetNextTrack for a prefab (lead-up, tutorial, turning, straight or end piece) and aligns
 * the new instance with the previous piece's end. TrackFinished advances the shared index and,
 * after a delay, CycleTracks drops the oldest piece and appends a new one. The piece list, its
 * index and DirectionValue are static, so other classes can read the current track without holding
 * this instance.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class HtrLevel : MonoSingleton<HtrLevel>
{
    /// <summary>
    /// Pools and difficulty sequence for one challenge, selected by HtrGame.Inst.curChallengeMode;
    /// each progression entry indexes trackPools.
    /// </summary>
    [System.Serializable]
    public struct ChallengeMode
    {
        public TrackPool[] trackPools;
        public int[] challengeTrackPoolProgression;
    }

    /// <summary>
    /// Reads the shared list at the shared index, so it only works after Reset has created the
    /// list.
    /// </summary>
    public static HtrTrack CurrentTrack => currentTracks[currentTrackIndex];
    /// <summary>
    /// Running sum of the directions picked so far (-1 left, 1 right); GetNextTrack only accepts a
    /// piece that keeps it within -1..1.
    /// </summary>
    public static int DirectionValue { get; private set; }
    /// <summary>
    /// Raised by GetNextTrack when the first end piece is chosen, and cleared by AddTrack once the
    /// finish line is scheduled.
    /// </summary>
    public static bool FirstEndTrack { get; set; }

    [SerializeField] private TrackPool[] trackPools;
    public TrackPool shortPool;
    [SerializeField] private GameObject leadUpTrack;
    [SerializeField] private GameObject endTrack;
    [SerializeField] private GameObject[] nufTracks;
    /// <summary>
    /// Difficulty indices walked once in order; after that AddTrack loops over
    /// trackPoolProgressionFinalLoop for as long as pieces are added.
    /// </summary>
    [SerializeField] private int[] trackPoolProgression;
    [SerializeField] private int[] trackPoolProgressionFinalLoop;
    /// <summary>
    /// FillLevel stops once this many end pieces are laid, and CycleTracks compares the player's
    /// index against the list size minus this count.
    /// </summary>
    [SerializeField] private int numEndTracks;
    [SerializeField] private float trackSwitchDelay;
    [SerializeField] private GameObject finishLine;

    [Header("Challenge Mode Pools")] [SerializeField] private ChallengeMode[] challengePools;

    // Non-inspector variables
    private readonly int[] allDirections = new int[] {0, -1, 1};
    private readonly int[] leftOrRight = new int[] {-1, 1};
    private static List<HtrTrack> currentTracks;
    /// <summary>
    /// Index into currentTracks of the piece the player is on.
    /// </summary>
    private static int currentTrackIndex;
    /// <summary>
    /// Summed spline length of the non-lead-up pieces, compared with the time left when
    /// GetPrefabFromPool picks prefabs.
    /// </summary>
    private float totalLength;
    private int progressionIndex;
    private bool progressionFinished;
    private IEnumerator trackSwitchIe;
    /// <summary>
    /// Direction of the last piece picked by the direction search; when it is 0 the next search
    /// order is shuffled.
    /// </summary>
    private int lastDir = 0;
    /// <summary>
    /// Set after the first failed pick; from then on non-challenge picks come from shortPool.
    /// </summary>
    private bool nearEnd = false;
    private bool firstEndTrackLaid = false;
    private int nufProgressionIndex;

    /// <summary>
    /// Counts down as lead-up pieces are handed out.
    /// </summary>
    private int startStraightTracks;
    private GameObject finishLineInstance;
    /// <summary>
    /// End pieces laid since Reset; FillLevel compares it with numEndTracks.
    /// </summary>
    private int endTracks;
    /// <summary>
    /// True only inside FillLevel, so AddTrack does not subtract the player's progress while the
    /// level is first built.
    /// </summary>
    private bool filling = false;
    /// <summary>
    /// Phase of the last piece chosen by GetNextTrack; AddTrack reads it to decide how the piece
    /// counts toward totalLength.
    /// </summary>
    private BuildPhase buildPhase;
    private bool challengeMode;
    private int m_difficultyOverride = -1;
    private bool m_pickedFromShortpool;

    /// <summary>
    /// Stops every pending track switch first, so a delayed CycleTracks from the old road cannot
    /// remove pieces from the new one.
    /// </summary>
    public void Reset(bool resetPosition, int startStraightTracks = 0, bool isChallengeMode = false)
    {
        StopAllCoroutines();
        if (resetPosition)
        {
            transform.position = Vector3.zero;
            transform.rotation = Quaternion.identity;
        }

        // The null check skips pieces Unity has already destroyed.
        if (currentTracks != null)
            for (int i = 0; i < currentTracks.Count; i++)
            {
                if (currentTracks[i])
                    Destroy(currentTracks[i].gameObject);
            }

        currentTracks = new List<HtrTrack>();
        currentTrackIndex = 0;
        totalLength = 0;
        progressionIndex = 0;
        progressionFinished = false;
        DirectionValue = 0;
        nearEnd = false;
        firstEndTrackLaid = false;
        FirstEndTrack = false;
        this.startStraightTracks = startStraightTracks;
        endTracks = 0;
        if (finishLineInstance) Destroy(finishLineInstance);
        challengeMode = isChallengeMode;
        // Rebuilding comes after every counter is cleared, because GetNextTrack and AddTrack read
        // those counters while laying pieces.
        FillLevel();
        for (int i = 0; i < 8; i++)
        {
            System.GC.Collect();
        }
    }

    private void FillLevel()
    {
        filling = true;
        // In the main menu every pick is an end piece, so this lays exactly numEndTracks pieces;
        // with numEndTracks at zero or below nothing is laid.
        while (endTracks < numEndTracks)
        {
            AddTrack();
        }

        filling = false;
    }

    private void AddTrack()
    {
        // Pick the track, then place it end-to-end with the previous one
        m_difficultyOverride = -1;
        m_pickedFromShortpool = false;
        int difficulty;
        if (!challengeMode)
        {
            // Outside challenge mode the index walks trackPoolProgression, then the final-loop
            // array once progressionFinished is set.
            difficulty = (progressionFinished ? trackPoolProgressionFinalLoop : trackPoolProgression)[progressionIndex];
        }
        else
        {
            difficulty = challengePools[HtrGame.Inst.curChallengeMode].challengeTrackPoolProgression[progressionIndex];
        }

        // GetNextTrack can change buildPhase, nearEnd and progressionIndex, so it runs before the
        // length and index bookkeeping below.
        GameObject track = GetNextTrack(difficulty);
        currentTracks.Add(Instantiate(track, transform).GetComponent<HtrTrack>());

        if (FirstEndTrack)
        {
            // The finish line is placed on the next frame, at a distance measured along the pieces
            // ahead; the first end piece gets no props.
            StartCoroutine(CustUtils.NextFrame(SpawnFinishLine));
            FirstEndTrack = false;
        }
        else
        {
            HtrEnvironment.Inst.SpawnProps(CustUtils.Last(currentTracks));
        }

        if (m_difficultyOverride != -1)
            difficulty = m_difficultyOverride;

        // Add up the track lengths
        if (buildPhase != BuildPhase.LeadUp)
            totalLength += CustUtils.Last(currentTracks).Spline.TotalLength;
        // When an end-phase piece is added during play, the player's progress on the current track
        // is subtracted from the running total.
        if (buildPhase == BuildPhase.End && !filling)
            totalLength -= HtrPlayer.CurrentTrackProgress;

        CustUtils.Last(currentTracks).SetDifficulty(difficulty);

        // Set that track's position and velocity end-to-end
        if (currentTracks.Count == 1)
        {
            // The first piece is turned so its start tangent faces +Z, and it is placed at the
            // level origin.
            Quaternion rot = Quaternion.LookRotation(currentTracks[0].Spline.GetVelocity(0));
            currentTracks[0].transform.rotation = Quaternion.Inverse(rot) * currentTracks[0].transform.rotation;
            currentTracks[0].transform.position = Vector3.zero;
        }
        else
        {
            Vector3 prevEndVel = (currentTracks[currentTracks.Count - 2]).Spline.GetVelocity(1);
            // A zero tangent would give LookRotation no direction, so the chord from the spline's
            // start to its end is used instead.
            if (prevEndVel == Vector3.zero)
                prevEndVel = (currentTracks[currentTracks.Count - 2]).Spline.GetPoint(1) - (currentTracks[currentTracks.Count - 2]).Spline.GetPoint(0);
            Quaternion prevEndRot = Quaternion.LookRotation(prevEndVel);
            Vector3 endStartVel = (currentTracks[currentTracks.Count - 1]).Spline.GetVelocity(0);
            if (endStartVel == Vector3.zero)
                endStartVel = (currentTracks[currentTracks.Count - 1]).Spline.GetPoint(1) - (currentTracks[currentTracks.Count - 1]).Spline.GetPoint(0);
            Quaternion endStartRot = Quaternion.LookRotation(endStartVel);
            (currentTracks[currentTracks.Count - 1]).transform.rotation = prevEndRot * Quaternion.Inverse(endStartRot) * (currentTracks[currentTracks.Count - 1]).transform.rotation;
            Vector3 prevEnd = (currentTracks[currentTracks.Count - 2]).Spline.GetPoint(1);
            Vector3 startEnd = (currentTracks[currentTracks.Count - 1]).Spline.GetPoint(0);
            (currentTracks[currentTracks.Count - 1]).transform.position = prevEnd + (startEnd - (currentTracks[currentTracks.Count - 1]).transform.position);
        }

        if (!challengeMode)
        {
            // Increase the progression index either to the next one or, once the progression is finished, around the final loop
            progressionIndex++;
            if (progressionFinished)
                progressionIndex %= trackPoolProgressionFinalLoop.Length;
            else
            {
                if (progressionIndex == trackPoolProgression.Length)
                {
                    progressionFinished = true;
                    progressionIndex = 0;
                }
            }
        }
        else
        {
            // Challenge progressions wrap back to their first entry.
            progressionIndex++;
            if (progressionIndex == (challengePools[HtrGame.Inst.curChallengeMode].challengeTrackPoolProgression.Length))
            {
                progressionIndex = 0;
            }
        }
    }

    /// <summary>
    /// Called when the player leaves a piece; it needs a following piece in the list, because the
    /// log reads the next index.
    /// </summary>
    public void TrackFinished()
    {
        if (!HtrPlayer.Crashed && HtrGame.CurrentState == HtrGame.State.Game && HtrDebug.Inst.log)
            Debug.Log("Track started: [" + currentTracks[currentTrackIndex + 1] + "], finished: [" + currentTracks[currentTrackIndex] + "]");

        currentTrackIndex++;
        // The delay is the trailer's destroy time while the trailer is active, otherwise
        // trackSwitchDelay.
        StartCoroutine(trackSwitchIe = CustUtils.Delay(HtrTrailer.Active ? HtrTrailer.Inst.trailerTrackDestroyTime : trackSwitchDelay, CycleTracks));
    }

    private void CycleTracks()
    {
        // destroy the first track and add another one
        if (currentTrackIndex >= currentTracks.Count - numEndTracks)
        {
            Destroy(currentTracks[0].gameObject);
            currentTracks.RemoveAt(0);
            currentTrackIndex--;
            AddTrack();
        }
    }

    public void SwitchTrackBonus(bool on)
    {
        for (int i = 0; i < currentTracks.Count; i++)
        {
            currentTracks[i].SetBonusTrack(on);
        }
    }

    /// <summary>
    /// Tries each source in turn: the main-menu end piece, lead-up straights, tutorial pieces, a
    /// piece that fits the time left, and finally the end piece.
    /// </summary>
    public GameObject GetNextTrack(int difficulty)
    {
        if (HtrGame.CurrentState == HtrGame.State.MainMenu)
        {
            endTracks++;
            return endTrack;
        }

        // Post-decrement: with startStraightTracks 2, two lead-up pieces are returned, and the
        // counter keeps falling below zero on later calls.
        if (startStraightTracks-- > 0)
        {
            buildPhase = BuildPhase.LeadUp;
            return leadUpTrack;
        }

        buildPhase = BuildPhase.Kits;

        if (!HtrNuf.S_NufCompleted && nufProgressionIndex < nufTracks.Length)
        {
            // Laying the last tutorial piece restarts the difficulty progression from its first
            // entry: one before it, as AddTrack steps the index on after this piece.
            if (nufProgressionIndex == nufTracks.Length - 1)
                progressionIndex = -1;
            return nufTracks[nufProgressionIndex++];
        }

        int dir = 0;

        // After a straight pick the order is shuffled; after a turn it stays straight, left,
        // right.
        int[] directions = lastDir == 0 ? CustUtils.Shuffled(allDirections) : allDirections;
        for (int i = 0; i < directions.Length; i++)
        {
            // Example: with DirectionValue 1 a right turn would give 2 and is skipped, so only a
            // straight or left piece can follow.
            if ((Mathf.Abs(directions[i] + DirectionValue) <= 1)
                && GetPrefabSet(difficulty, directions[i]).Length > 0)
            {
                dir = directions[i];
                GameObject prefab = GetPrefabFromPool(difficulty, directions[i]);
                // A null prefab means no piece in that set passed the time and shape checks, so
                // the next direction is tried.
                if (prefab)
                {
                    DirectionValue += dir;
                    lastDir = dir;
                    return prefab;
                }
            }
        }

        // When no direction fits, the first failure sets nearEnd and retries with short pieces;
        // later failures return end pieces.
        buildPhase = BuildPhase.End;
        if (!nearEnd)
        {
            nearEnd = true;
            return GetNextTrack(difficulty);
        }
        if (!firstEndTrackLaid)
        {
            firstEndTrackLaid = true;
            // Only the first end piece raises FirstEndTrack, so the finish line is scheduled once.
            FirstEndTrack = true;
        }
        endTracks++;
        return endTrack;
    }

    /// <summary>
    /// Tries one direction's pieces in random order and returns the first that fits the remaining
    /// time and passes the end-point check, or null when none does.
    /// </summary>
    public GameObject GetPrefabFromPool(int difficulty, int dir)
    {
        GameObject[] prefabSet = CustUtils.Shuffled(GetPrefabSet(difficulty, dir));
        for (int i = 0; i < prefabSet.Length; i++)
        {
            float length = prefabSet[i].GetComponent<BezierSpline>().TotalLength;
            // Challenge mode: get different track sections from random pools until the time limit 
            // is reached, ensuring there is always a path to the end position 
            if (totalLength + length <= UI_HUD.TimeLeft + 1 && (HtrGame.Inst.challengeMode))
            {
                // With at most one piece laid, any piece within the time limit is accepted without
                // the end-point check.
                if (currentTracks.Count > 1)
                {
                    HtrTrack newTrack = prefabSet[i].GetComponent<HtrTrack>();
                    Vector3 prevEndVel = (CustUtils.Last(currentTracks)).Spline.GetVelocity(1);
                    if (prevEndVel == Vector3.zero)
                        prevEndVel = (CustUtils.Last(currentTracks)).Spline.GetPoint(1) - (CustUtils.Last(currentTracks)).Spline.GetPoint(0);
                    Quaternion prevEndRot = Quaternion.LookRotation(prevEndVel);
                    Vector3 endStartVel = newTrack.Spline.GetVelocity(0);
                    if (endStartVel == Vector3.zero)
                        endStartVel = newTrack.Spline.GetPoint(1) - newTrack.Spline.GetPoint(0);
                    Quaternion endStartRot = Quaternion.LookRotation(endStartVel);
                    // transform end position into local end position of last track
                    if (((prevEndRot * Quaternion.Inverse(endStartRot) * (newTrack.Spline.GetPoint(1)))).z >= -5)
                    {
                        return prefabSet[i];
                    }
                }
                else
                {
                    return prefabSet[i];
                }
            }
            // All other modes: get different track sections from random pools until the time limit 
            // based on nominal speed is reached, ensuring there is always a path to the end position 
            if ((totalLength + length) / HtrGame.Player.MaxSpeed <= UI_HUD.TimeLeft + 1)
            {
                if (currentTracks.Count > 1)
                {
                    HtrTrack newTrack = prefabSet[i].GetComponent<HtrTrack>();
                    Vector3 prevEndVel = (CustUtils.Last(currentTracks)).Spline.GetVelocity(1);
                    if (prevEndVel == Vector3.zero)
                        prevEndVel = (CustUtils.Last(currentTracks)).Spline.GetPoint(1) - (CustUtils.Last(currentTracks)).Spline.GetPoint(0);
                    Quaternion prevEndRot = Quaternion.LookRotation(prevEndVel);
                    Vector3 endStartVel = newTrack.Spline.GetVelocity(0);
                    if (endStartVel == Vector3.zero)
                        endStartVel = newTrack.Spline.GetPoint(1) - newTrack.Spline.GetPoint(0);
                    Quaternion endStartRot = Quaternion.LookRotation(endStartVel);
                    // transform end position into local end position of last track
                    if (((prevEndRot * Quaternion.Inverse(endStartRot) * (newTrack.Spline.GetPoint(1)))).z >= -5)
                    {
                        return prefabSet[i];
                    }
                }
                else
                {
                    return prefabSet[i];
                }
            }
        }

        return null;
        
    }

    /// <summary>
    /// Places the finish line where the player would be when time runs out at the current speed,
    /// counting from the piece after the current one.
    /// </summary>
    public void SpawnFinishLine()
    {
        // ReSharper disable once PossibleLossOfFraction
        float distance = (UI_HUD.TimeLeft + 1) * HtrPlayer.Speed;
        int trackIndex = currentTrackIndex + 1;
        // Example: a distance of 250 over pieces 100 long ends on the third of them, 50 units
        // along its spline.
        for (; distance > currentTracks[trackIndex].Spline.TotalLength; distance -= currentTracks[trackIndex].Spline.TotalLength, trackIndex++) ;
        Vector3 finishLinePosition = currentTracks[trackIndex].Spline.GetPointDistance(distance);
        // A point 0.1 units earlier gives the forward direction for the finish line's rotation.
        Vector3 precedingPointPosition = currentTracks[trackIndex].Spline.GetPointDistance(distance - 0.1f);
        finishLineInstance = Instantiate(finishLine, finishLinePosition, Quaternion.LookRotation(finishLinePosition - precedingPointPosition));
    }

    /// <summary>
    /// Any direction other than -1 or 1 selects straight pieces; challenge mode ignores nearEnd and
    /// uses its own pools.
    /// </summary>
    private GameObject[] GetPrefabSet(int difficulty, int direction)
    {
        m_pickedFromShortpool = nearEnd;
        if (challengeMode)
        {
            switch (direction)
            {
                default:
                    return challengePools[HtrGame.Inst.curChallengeMode].trackPools[difficulty].straight;
                case -1:
                    return challengePools[HtrGame.Inst.curChallengeMode].trackPools[difficulty].leftTurning;
                case 1:
                    return challengePools[HtrGame.Inst.curChallengeMode].trackPools[difficulty].rightTurning;
            }
        }

        switch (direction)
        {
            default:
                return (nearEnd ? shortPool : trackPools[difficulty]).straight;
            case -1:
                return (nearEnd ? shortPool : trackPools[difficulty]).leftTurning;
            case 1:
                return (nearEnd ? shortPool : trackPools[difficulty]).rightTurning;
        }
    }

    /// <summary>
    /// Straight-line distance from fromPos to the start of the first turn, searched from the oldest
    /// held piece; infinity when no piece has a turn.
    /// </summary>
    public float DistanceToFirstTrigger(Vector3 fromPos)
    {
        for (int i = 0; i < currentTracks.Count; i++)
        {
            if (currentTracks[i].turns.Count > 0)
            {
                return (currentTracks[i].turns[0].start.transform.position - fromPos).magnitude;
            }
        }
        return float.PositiveInfinity;
    }

    private enum BuildPhase
    {
        LeadUp, Kits, End
    }

    /// <summary>
    /// Prefabs for one difficulty, split by turn direction to match the -1, 0 and 1 values used by
    /// GetPrefabSet.
    /// </summary>
    [System.Serializable]
    public struct TrackPool
    {
        public GameObject[] leftTurning;
        public GameObject[] straight;
        public GameObject[] rightTurning;
    }
}
