using System.Collections.Generic;
using UnityEngine;
using System.Collections;

/// <summary>
/// Organizes all the environment aesthetics and look and feel.
/// </summary>
public class HtrEnvironment : MonoSingleton<HtrEnvironment>
{
    public float transitionTime;
    public EnvironmentTransition[] environments;
    public EnvironmentTransition[] challengeEnvironments;
    public EnvironmentTransition localChallengeEnvironment;

    [SerializeField] private float propFollowConfigChance;
    [SerializeField] private float[] propFillPercentages, elevatedPropFillPercentages;
    [SerializeField] private AnimationCurve propSwitchCurve;
    [SerializeField] private Material trackTintMaterial;
    [SerializeField] private Material propTintMaterial;
    [SerializeField] private Material skyTintMaterial;
    [SerializeField] private Material skyMidTintMaterial;
    [SerializeField] private Material skyFloorTintMaterial;
    [SerializeField] private Material followLineTintMaterial;
    [SerializeField] private Color followLinePulseColor;
    [SerializeField] private float followLinePulseTime;
    [SerializeField] private AnimationCurve followLinePulseCurve;

    private EnvironmentTransition currentEnvironment;
    /// <summary>
    /// Static, so the blend state is shared by every instance and kept across scene reloads. Awake
    /// applies it straight away.
    /// </summary>
    private static float curTransitionValue = 1f;
    public int environmentIndex = 0;
    private float followLinePulseT;

    [System.Serializable] public struct EnvironmentTransition
    {
        public int scoreToProgress;
        public Color fogColour;
        public Color[] colours;
        public HtrProp[] propSpreadPrefabs;
        public HtrProp[] propFollowPrefabs;
        public List<PropInstance> CurrentProps { get; set; }
    }
    [System.Serializable] public class PropInstance
    {
        public HtrProp prop;
        public int environmentIndex;
        public float distance;
        public int poolIndex;

        public PropInstance(Transform instance, int poolIndex)
        {
            prop = instance.GetComponent<HtrProp>();
            // Records the environment index at spawn time, not the environment the prop list
            // belongs to.
            environmentIndex = Inst.environmentIndex;
            this.poolIndex = poolIndex;
        }
    }

    void Awake()
    {
        currentEnvironment = environments[environmentIndex];
        prevEnv = currentEnvironment;

        // Each shared material is copied so tint changes apply to these runtime copies, not to the
        // assets.
        propTintMat = new Material(propTintMaterial);
        trackTintMat = new Material(trackTintMaterial);
        skyTintMat = new Material(skyTintMaterial);
        skyMidTintMat = new Material(skyMidTintMaterial);
        skyFloorTintMat = new Material(skyFloorTintMaterial);
        followLineTintMat = new Material(followLineTintMaterial);

        SetColors(curTransitionValue);
    }

    /// <summary>
    /// Reset the current environment.
    /// </summary>
    public void Reset(int startIndex = 0)
    {
        if (transitionIe != null) StopCoroutine(transitionIe);
        transitioning = false;

        // Keeping prevEnvI in step with the start index keeps index tracking consistent after a
        // reset. prevEnv itself is not changed.
        prevEnvI = startIndex;
        environmentIndex = startIndex;
        currentEnvironment = environments[environmentIndex];

        // Passing 1 applies the current colours in full and marks the blend as finished.
        SetColors(1f);
    }

    /// <summary>
    /// Register an element that will be tinted to the game environment.
    /// </summary>
    public void RegisterElement(EnvironmentColorElement e)
    {
        if (e.colorType == ColorTypes.Track)
            e.SetMaterial(trackTintMat);
        else if (e.colorType == ColorTypes.Prop)
            e.SetMaterial(propTintMat);
        else if (e.colorType == ColorTypes.Sky)
            e.SetMaterial(skyTintMat);
        else if (e.colorType == ColorTypes.SkyMid)
            e.SetMaterial(skyMidTintMat);
        else if (e.colorType == ColorTypes.SkyFloor)
            e.SetMaterial(skyFloorTintMat);
        else if(e.colorType == ColorTypes.FollowLine)
            e.SetMaterial(followLineTintMat);
    }

    private IEnumerator transitionIe;
    private int prevEnvI;
    private bool transitioning = false;

    private Material trackTintMat, propTintMat, skyTintMat, skyMidTintMat, skyFloorTintMat, followLineTintMat;
    private EnvironmentTransition prevEnv;

    void Update()
    {
        // While a blend runs, SetColors already writes the follow line colour. Writing it here as
        // well would snap the line to the target colour.
        if(!transitioning)
            followLineTintMat.SetColor("_ColorA", Color.Lerp(currentEnvironment.colours[0], followLinePulseColor, followLinePulseT));
    }

    /// <summary>
    /// Transitions if a score criterion for transiting has been reached.
    /// </summary>
    /// <param name="force">Will force a transition if true.</param>
    public void CheckTransition(bool force = false)
    {
        if (HtrGame.InMultiplayer) return;

        // A new score or forced transition is only considered once the previous blend has reached
        // 1, so blends never overlap through this path.
        if (curTransitionValue == 1 && !HtrTrailer.Active)
        {
            //Ensures that the score transition on the same index.
            // It won't ignore the index otherwise.
            prevEnvI = environmentIndex;

            int nextEnvI = prevEnvI;

            //Uses the score to find the next usable index.
            // But it can be forced to transition too.
            while (UI_HUD.Score >= environments[nextEnvI].scoreToProgress && nextEnvI < environments.Length - 1) nextEnvI++;
            // A forced step adds one, but never past the last environment.
            if (force && nextEnvI < environments.Length - 1) nextEnvI++;

            if (prevEnvI != nextEnvI) Transition(nextEnvI);
        }
    }

    //Transitions to the next environment.
    public void Transition(EnvironmentTransition env)
    {
        prevEnv = currentEnvironment;
        currentEnvironment = env;

        // Zero also blocks CheckTransition until FinishTransition sets it back to 1.
        curTransitionValue = 0;
        transitioning = true;

        // The handle is kept so Reset can stop a running blend. Trailer mode uses its own cycle
        // time.
        StartCoroutine(transitionIe = CustUtils.TimerLoop(
        HtrTrailer.Active ? HtrTrailer.Inst.trailerEnvironmentCycleTime : transitionTime,
        f => SetColors(f),
        () => FinishTransition()));
    }

    //Transitions by an index.
    public void Transition(int nextEnvI)
    {
        environmentIndex = nextEnvI;
        Transition(environments[environmentIndex]);
    }

    //Changes the environment.
    public void TransitionToNext()
    {
        if(HtrTrailer.Active && HtrPlayer.Driving)
        {
            prevEnvI = environmentIndex;
            // Wraps back to the first environment after the last one while the trailer cycles.
            Transition((environmentIndex + 1) % environments.Length);
        }
    }

    /// <summary>
    /// Transitions to the challenge environment at the given index.
    /// </summary>
    public void TransitionToChallenge(int challengeIndex)
    {
        Transition(challengeEnvironments[challengeIndex]);
    }

    /// <summary>
    /// Transition to the local challenge, since it's special.
    /// </summary>
    public void TransitionToLocalChallenge()
    {
        Transition(localChallengeEnvironment);
        HtrCamera.Inst.EnableLocalChallengeEffects(true);
    }

    private void SetColors(float t)
    {
        //Gets the current transition value.
        curTransitionValue = t;

        //Interpolates fog colors.
        RenderSettings.fogColor = Color.Lerp(prevEnv.fogColour, currentEnvironment.fogColour, t);

        //Interpolates all element colors that are tinted.
        propTintMat.SetColor("_ColorA", Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue));
        // Every environment needs at least two colours, because both slots are read here.
        propTintMat.SetColor("_ColorB", Color.Lerp(prevEnv.colours[1], currentEnvironment.colours[1], curTransitionValue));

        trackTintMat.SetColor("_ColorA", Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue));
        trackTintMat.SetColor("_ColorB", Color.Lerp(prevEnv.colours[1], currentEnvironment.colours[1], curTransitionValue));

        skyTintMat.SetColor("_ColorA", Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue));
        skyTintMat.SetColor("_ColorB", Color.Lerp(prevEnv.colours[1], currentEnvironment.colours[1], curTransitionValue));

        skyMidTintMat.SetColor("_ColorA", Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue));
        skyMidTintMat.SetColor("_ColorB", Color.Lerp(prevEnv.colours[1], currentEnvironment.colours[1], curTransitionValue));

        skyFloorTintMat.SetColor("_ColorA", Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue));
        skyFloorTintMat.SetColor("_ColorB", Color.Lerp(prevEnv.colours[1], currentEnvironment.colours[1], curTransitionValue));

        Color fl = Color.Lerp(prevEnv.colours[0], currentEnvironment.colours[0], curTransitionValue);
        followLineTintMat.SetColor("_ColorA", Color.Lerp(fl, followLinePulseColor, followLinePulseT));
    }

    private void FinishTransition()
    {
        SetColors(1);
        // Cleared before CheckTransition, so a new blend that it starts keeps its own flag.
        transitioning = false;
        // Runs after the blend is complete, so a score that passed several thresholds during the
        // blend moves on to the next environment straight away.
        CheckTransition();
    }

    /// <summary>
    /// Spawns a random prop either in cycles along the track or a spread.
    /// </summary>
    public void SpawnProps(HtrTrack track)
    {
        if (HtrDebug.Inst.disableProps) return;

        //Decides whether to spawn cycles or a spread.
        bool followConfig = Random.Range(0f, 1f) <= propFollowConfigChance;
        if (followConfig)
        {
            //Decides the random type of prop in the cycle.
            int propI = Random.Range(0, currentEnvironment.propFollowPrefabs.Length);
            // Every following locator gets the same prefab, so the props form a uniform line.
            for (var i = 0; i < track.propTransformsFollowing.Length; i++)
                SpawnProp(track.propTransformsFollowing[i], currentEnvironment.propFollowPrefabs[propI].gameObject, propI, track);
        }
        else
        {
            // Picks a fill fraction and scales it by the locator count. A fraction of 0.5 with 9
            // spread locators fills the first 4, because the cast truncates.
            int fillCount =
                (int)((track.noOverheadProps ? CustUtils.GetRandom(elevatedPropFillPercentages) : CustUtils.GetRandom(propFillPercentages))
                * track.propTransformsSpread.Length);

            if (currentEnvironment.propSpreadPrefabs.Length > 0)
                for (var i = 0; i < fillCount; i++)
                {
                    //Decides the random type of prop in the spread.
                    int localPropI;
                    // Redraws until it finds a prop allowed on this track. If the track forbids
                    // overhead props and every spread prefab is overhead, this loop never ends.
                    while (currentEnvironment.propSpreadPrefabs[
                        localPropI = Random.Range(0, currentEnvironment.propSpreadPrefabs.Length)].overhead && track.noOverheadProps) ;

                    SpawnProp(track.propTransformsSpread[i], currentEnvironment.propSpreadPrefabs[localPropI].gameObject, localPropI, track);
                }
        }
    }

    /// <summary>
    /// Spawns a prop based off prefabs and locator positions.
    /// </summary>
    /// <param name="poolIndex">Index in an array prop set.</param>
    public void SpawnProp(Transform locator, GameObject prop, int poolIndex, HtrTrack track)
    {
        if (prop && locator)
        {
            GameObject instance = Instantiate(prop, locator);
            instance.transform.rotation = Quaternion.identity;

            //Adds a prop id
            if (currentEnvironment.CurrentProps == null)
                currentEnvironment.CurrentProps = new List<PropInstance>();
            currentEnvironment.CurrentProps.Add(new PropInstance(instance.transform, poolIndex));
        }
    }

    /// <summary>
    /// Gets a random prop that's in this game.
    /// </summary>
    public GameObject GetRandomProp()
    {
        return currentEnvironment.propSpreadPrefabs.Length > 0 ?  CustUtils.GetRandom(currentEnvironment.propSpreadPrefabs).gameObject : null;
    }

    /// <summary>
    /// Pulses the follow line colour over time with the selected curve.
    /// </summary>
    public void PulseFollowLine()
    {
        // Each pulse starts its own timer. Pulses that overlap all write the same field, and the
        // latest write wins.
        StartCoroutine(CustUtils.TimerLoop(followLinePulseTime, t => followLinePulseT = followLinePulseCurve.Evaluate(t)));
    }
}
