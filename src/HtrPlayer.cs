/*
 * Moves a car along the current track's spline on each physics step: Speed advances
 * CurrentTrackProgress, and the car is placed at the spline point for that distance, with a
 * ballistic arc used over jump sections. Track triggers call the Enter/Exit methods, which set
 * turnState. FixedUpdate then reads HtrControls.DriftUp against that state to start or end drifts,
 * score taps, enter boost zones, or punish input that comes too soon or too late. Drift phases run
 * as timer coroutines that write drift, steering and NormalisedDrift, which FixedUpdate applies to
 * the child transforms. Failures go through SpinOut, then Die, then Crash, which reports the run,
 * schedules the end-of-run screen and destroys the car. FixedUpdate depends on the drift line and
 * follow effects that Reset creates. The remaining methods apply paint, rims, decals, trails and
 * body kits.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Analytics;
using Random = UnityEngine.Random;

/// <summary>
/// Speed, progress, drift and crash flags are static properties, so other code reads them without a
/// reference, and every instance writes the same values.
/// </summary>
public class HtrPlayer : MonoBehaviour
{
	[Header("Components")]
	public Transform driftTransform;
    public Transform tiltTransform;
    public Transform laneOffsetTransform;
    public GameObject artParentObject;
    public Animator animator;
    [SerializeField] private Transform driftLineLocator;
    public List<GameObject> exhaustTrails;
    public List<GameObject> headLightTrails;
    public List<GameObject> tailLightTrails;
    [SerializeField] private GameObject exhaustPfx;
    [SerializeField] private Transform[] sideTrailHolders;
    [SerializeField] private ScrollingUVs[] speedLinesScrollingUvs;
    [SerializeField] private Transform[] wheelTransforms;
    [SerializeField] private MeshRenderer decalRenderer;
    public Transform trailTransform;

    // Body renderers
    [SerializeField] private MeshRenderer[] frontBodyRenderers;
    [SerializeField] private MeshRenderer[] midBodyRenderers;
    [SerializeField] private MeshRenderer[] backBodyRenderers;
    [SerializeField] private GameObject[] frontBodyKits;
    [SerializeField] private GameObject[] midBodyKits;
    [SerializeField] private GameObject[] backBodyKits;

    [SerializeField] private Transform shadowTransform;

	[Header("Visual")]
    [SerializeField] private float explosionOffsetY;
    [SerializeField] private float wheelRadius;
    [Header("Audio")]
    [SerializeField] private string engineSound = "Engine_Lp";
    #region Public non-inspectors
    /// <summary>
    /// Drifts go from NotTurning to InTurnStart (TurnStartEnter), then to InTurn (DriftUp false in
    /// FixedUpdate), then to InTurnEnd (TurnEndEnter), and back to NotTurning (DriftUp true). Taps
    /// go from NotTurning to InTapTrigger and back. Boost zones go from InBoostZoneStart to
    /// InBoostZone to InBoostZoneEnd, which returns to InBoostZone with a Boost.
    /// </summary>
    enum TurningState { NotTurning, InTurnStart, InTurn, InTurnEnd, InTapTrigger, InBoostZoneStart, InBoostZone, InBoostZoneEnd }

    public MeshRenderer[] WheelRenderers
    {
        // Collected once, on first access, from every MeshRenderer under the first wheel's parent,
        // so wheelTransforms must not be empty. Renderers added after that first access are not
        // picked up.
        get { return wheelRenderers ?? (wheelRenderers = wheelTransforms[0].parent.GetComponentsInChildren<MeshRenderer>()); }
    }
    public static float Speed { get; private set; }
    public static float CurrentTrackProgress { get; set; }
    public static float TotalTrackProgress { get; set; }
    public bool TurningRight
    {
        get
        {
            // During a drift, this reports the opposite of the trigger's rightTurn flag. Otherwise
            // it reports the turnDeltaRight flag from the last FixedUpdate.
            return turnState == TurningState.InTurn || turnState == TurningState.InTurnEnd ? !turnTriggerRight : turnDeltaRight;
        }
    }
    public float MaxSpeed
    {
        // For example, a multiplier of 1.2 with a base of 50 and a boostAmount of 10 gives 70.
        get { return HtrInventory.SpeedMultiplier * RemoteSync.BaseSpeed + boostAmount; }
    }
    public static bool Drifting { private set; get; }
    public static bool BonusActive { private set; get; }
    public static bool SpunOut { private set; get; }
    public static bool Driving { get { return Speed > 0f && !Crashed; } }
    public static bool Crashed { private set; get; }
    public static int CurrentTap { private set; get; }
    public static System.DateTime LastDeath { private set; get; }

    public static float SmoothedRotation { private set; get; }
    public static float NormalisedDrift { set; get; }

    #endregion
    #region Private non-inspectors    
    private static Material currentMaterial;
    private float turnAngle;
    private float lastSpeed;
    private Vector3 lastDir;
    private Vector3 lastPos;
    private float lastTurnAngle;
    private float drift;
    private float maxDriftOut;
    private float driftStartDist;
    private float steering;
    private bool initialInput;
    /// <summary>
    /// True for tapCooldown seconds after the last completed tap, which keeps the too-soon check
    /// from firing right after a tap.
    /// </summary>
    private bool TapCooldown { get { return Time.time <= lastTapTime + HtrGame.Inst.tapCooldown; } }
    private Vector3 dir;
    private bool turnDeltaRight;
    private bool turnTriggerRight;
    private float turnDelta;
    private float turnForce;
    private float smoothedIncline;
    private TurningState turnState;
    /// <summary>
    /// Holds the running drift timer so that each new drift phase can stop the previous one before
    /// it starts.
    /// </summary>
    private IEnumerator driftIe;
    private bool driftRight;
    private GameObject driftLine;
    private EffectArray followEffects;
    private ParticleSystem[] driftEndPfx;
    private ParticleSystem[] tapPfx;
    private ParticleSystem boostPfx;
    private ParticleSystem landPfx;
    /// <summary>
    /// Set to 0 or 1 by EndDrift. It is used as an index into the drift-end particle, shake and
    /// end-animation arrays.
    /// </summary>
    private int rating;
    private float perfectAudioLastPlayTime;
    private float goodAudioLastPlayTime;
    /// <summary>
    /// Decremented each time a drift ends cleanly in FixedUpdate. Reaching zero calls EndBonus.
    /// </summary>
    private int boostTurnsRemaining;
    private bool turnFailed;
    private bool turnAttempted;
    private bool tapSectionFailed;
    /// <summary>
    /// Copied from the arguments of TapTriggerEnter and read when the tap completes in FixedUpdate.
    /// </summary>
    private bool lastTapTrigger;
    private bool triggerBoost;
    private float lastTapTime;
    private float tilt;
    private GameObject currentTrail;
    private float wheelRot;
    /// <summary>
    /// Kept so that a new tap restarts the delay that returns the follow effects to their driving
    /// state.
    /// </summary>
    private IEnumerator followTapDisableIe;
    private float boostAmount;
    private bool boosting;
    private bool skidding;
    private bool lastSkidding;
    private bool usedContinued;
    private TrackTrigger currentTurnTrigger;
    private MeshRenderer[] wheelRenderers;
    private GameObject[] skidTrails;
    private bool jumping;
    /// <summary>
    /// World-space velocity during a jump: seeded from the launch step and pulled down each step by
    /// gravity.
    /// </summary>
    private Vector3 jumpVel;
    private float jumpSpeed;
    private AudioObject carAudio;
    #endregion

    /// <summary>
    /// The shadow starts hidden, and three gesture UI fields are hidden for the animation hookup.
    /// </summary>
    private void Awake()
    {
        if (shadowTransform)
            shadowTransform.gameObject.SetActive(false);

        // Hide unused gesture fields
        UiHookup<AnimationField.DataField, Animator, string>.HideUiElement(AnimationField.DataField.GestureHold);
        UiHookup<AnimationField.DataField, Animator, string>.HideUiElement(AnimationField.DataField.GestureRelease);
        UiHookup<AnimationField.DataField, Animator, string>.HideUiElement(AnimationField.DataField.GestureTap);
    }

    /// <summary>
    /// With resetPos false, position, progress and speed are kept, and only the drift, turn and
    /// flag state is cleared. The drift line, follow effects and particle systems are created only
    /// when missing, so they are reused across resets.
    /// </summary>
    public void Reset(bool resetPos = true)
    {
        enabled = true;
        if (resetPos)
        {
            ResetPosition();
            TotalTrackProgress = CurrentTrackProgress = 0f;
            Speed = 0f;
        }
        turnAngle = transform.rotation.eulerAngles.y;
        drift = 0f;
        maxDriftOut = 0f;
        NormalisedDrift = 0f;
        smoothedIncline = 0f;
        SmoothedRotation = transform.rotation.eulerAngles.y;
        lastDir = Vector3.zero;
        lastPos = transform.position;
        // Yaw of the car's forward direction flattened onto the ground plane.
        lastTurnAngle = Quaternion.LookRotation(CustUtils.SetY(transform.forward, 0f), Vector3.up).eulerAngles.y;
        SpunOut = false;
        Crashed = false;
        skidTrails = new GameObject[4];
        turnState = TurningState.NotTurning;
        lastSkidding = false;
        turnFailed = false;
        turnAttempted = false;
        BonusActive = false;
        CurrentTap = 0;
        usedContinued = false;
        initialInput = false;

        // Any running engine loop is stopped before the new one starts, so repeated resets do not
        // stack engine sounds.
        AudioController.Stop(engineSound);
        carAudio = AudioController.Play(engineSound);
        // Clears the Perfect audio item's _lastChosen index. Drift and tap outcomes clear the same
        // field on the Good and Perfect items.
        AudioController.GetAudioItem("Perfect")._lastChosen = -1;
        
        if (currentTrail)
            currentTrail.gameObject.SetActive(false);
        if (!driftLine)
            driftLine = Instantiate(HtrGame.Inst.driftLinePrefab, driftLineLocator);
        driftLine.gameObject.SetActive(false);
        if (!followEffects)
        {
            followEffects = Instantiate(HtrGame.Inst.followEffectsPrefab, transform).GetComponent<EffectArray>();
            followEffects.transform.localScale = Vector3.one;
        }
        followEffects.SetState(EffectArray.TrailEffectState.Driving);
        if (exhaustPfx)
            exhaustPfx.SetActive(false);

        if (!HtrDebug.Inst.disablePfx)
        {
            // The array matches the prefab list; a null prefab leaves a null slot, which EndDrift
            // checks before playing. The tap loop has no such check, so every tapBurstPfx entry
            // must be set. With particles disabled, these arrays stay null.
            if (driftEndPfx == null)
            {
                driftEndPfx = new ParticleSystem[HtrGame.Inst.driftEndBurstPfx.Length];
                for (int i = 0; i < HtrGame.Inst.driftEndBurstPfx.Length; i++)
                {
                    if (HtrGame.Inst.driftEndBurstPfx[i])
                        driftEndPfx[i] = Instantiate(HtrGame.Inst.driftEndBurstPfx[i], transform).GetComponent<ParticleSystem>();
                }
            }
            if (tapPfx == null)
            {
                tapPfx = new ParticleSystem[HtrGame.Inst.tapBurstPfx.Length];
                for (int i = 0; i < tapPfx.Length; i++)
                    tapPfx[i] = Instantiate(HtrGame.Inst.tapBurstPfx[i], transform).GetComponent<ParticleSystem>();
            }
            if (!landPfx)
                landPfx = Instantiate(HtrGame.Inst.jumpLandingPfx, transform).GetComponent<ParticleSystem>();
        }

        if (HtrDebug.Inst.disableCarLights)
            SetLightsEnabled(false);
    }

    /// <summary>
    /// In countdown mode, the car is placed behind the spline's end by the distance it will cover
    /// at MaxSpeed during the countdown and optional intro. For example, a MaxSpeed of 40, a
    /// countdown of 3 s and an intro of 2 s put it 200 units before the end of a 1000-unit spline,
    /// at progress 800. TotalTrackProgress is left unchanged in that mode.
    /// </summary>
    public void ResetPosition(bool positionForCountDown = false, bool showIntroAnim = false)
    {
        SetLightsEnabled(false);
        if (positionForCountDown)
        {
            float countdownDistance = MaxSpeed * (UI_HUD.Inst.totalCountdownTime + (showIntroAnim ? HtrCamera.Inst.introAnimDuration : 0f));
            CurrentTrackProgress = HtrLevel.CurrentTrack.Spline.TotalLength - countdownDistance;
            transform.position = HtrLevel.CurrentTrack.Spline.GetPointDistance(CurrentTrackProgress) + HtrGame.Inst.carOffset;
        }
        else
        {
            TotalTrackProgress = CurrentTrackProgress = 0;
            transform.position = Vector3.zero;
        }
        transform.rotation = Quaternion.identity;
        SetLightsEnabled(true);
    }

    public void MaxOutSpeed()
    {
        Speed = MaxSpeed;
    }

    /// <summary>
    /// Runs the turning state machine, then advances speed and progress, positions the car
    /// (including jumps), derives yaw, pitch and wheel rotation, adds score, and sizes the drift
    /// line. The order matters because the later steps read lastPos and lastDir from the previous
    /// step.
    /// </summary>
    private void FixedUpdate()
    {
        // Nothing moves or scores while the car is spun out, crashed, paused or in the garage.
        if (SpunOut || Crashed || HtrGame.Paused || HtrGame.CurrentState == HtrGame.State.Garage)
            return;

        // Tapping
        if (turnState == TurningState.InTapTrigger)
        {
            // A tap completes when DriftUp turns true inside the tap zone (or under autoplay). The
            // state returns to NotTurning before the outcome is scored.
            if (!HtrControls.DriftUp || HtrDebug.Inst.autoPlay)
            {
                turnState = TurningState.NotTurning;
                // A boost fires only on a section's last tap, only when no tap in the section was
                // missed, and only when the trigger asked for one.
                if (lastTapTrigger && !tapSectionFailed && triggerBoost)
                {
                    Boost();
                    AudioController.GetAudioItem("Good")._lastChosen = -1;
                }
                else if (CurrentTap > 0 || !lastTapTrigger)
                    HtrCamera.Inst.TapTriggerEffects(lastTapTrigger, !tapSectionFailed);

                // A clean final tap counts as a perfect: the combo grows and boosting is set. That
                // flag keeps adding score every step until the car lands from a jump.
                if (lastTapTrigger && !tapSectionFailed)
                {
                    AudioController.Play("Perfect");
                    perfectAudioLastPlayTime = Time.time;
                    UI_HUD.Inst.AddToCombo();
                    UI_HUD.Inst.UpdateCombo(true);
                    UI_HUD.Inst.DriftStart(true);
                    boosting = true;
                }
                else
                    UI_HUD.Inst.TapSuccess(HtrGame.Inst.tapScore * HtrGame.ComboLength);

                // Switch follow effects to their drifting state for a short time, then back to driving
                followEffects.SetState(EffectArray.TrailEffectState.Drifting);
                if (followTapDisableIe != null)
                    StopCoroutine(followTapDisableIe);
                StartCoroutine(followTapDisableIe = CustUtils.Delay(HtrGame.Inst.followEffectTapDuration, () => { followEffects.SetState(EffectArray.TrailEffectState.Driving); }));

                AudioController.Play("Good");
                if (!HtrDebug.Inst.disablePfx)
                {
                    // A clean final tap after at least one earlier tap plays the last burst. Every
                    // other tap plays tapPfx[CurrentTap] and then advances the counter, so the
                    // taps in a section must stay below the array's length. With particles
                    // disabled, CurrentTap stays 0.
                    ParticleSystem burst = lastTapTrigger && !tapSectionFailed && CurrentTap > 0 ? CustUtils.Last(tapPfx) : tapPfx[CurrentTap++];
                    burst.Play();
                }
                lastTapTime = Time.time;
            }
        }

        // Entering and exiting boost zones
        else if (turnState == TurningState.InBoostZoneStart && !HtrControls.DriftUp)
        {
            turnState = TurningState.InBoostZone;
        }
        else if (turnState == TurningState.InBoostZone && HtrControls.DriftUp)
        {
            // If DriftUp turns true before the end area is reached, the boost zone is abandoned.
            turnState = TurningState.NotTurning;
        }
        else if (turnState == TurningState.InBoostZoneEnd && HtrControls.DriftUp)
        {
            turnState = TurningState.InBoostZone;
            Boost();
        }
        else
        {
            // Too soon check
            if (turnState == TurningState.NotTurning && !turnFailed && !HtrControls.DriftUp && !SpunOut && !TapCooldown && !UI_HUD.InCountdown && HtrGame.CurrentState == HtrGame.State.Game && !HtrGame.PauseCooldown && HtrNuf.S_NufCompleted)
            {
                UI_HUD.Inst.Popup("TOO SOON!", UI_HUD.PopupType.Bad, 0f, false);
                SpinOut(1.5f);
                return;
            }

            // Starting drifts
            if (turnState == TurningState.InTurnStart || (turnState == TurningState.NotTurning && turnFailed))
            {
                if (!HtrControls.DriftUp || HtrDebug.Inst.autoPlay)
                {
                    if (!SpunOut)
                    {
                        turnState = TurningState.InTurn;
                        turnAttempted = true;
                        UI_HUD.Inst.DriftStart(false);
                        StartDrift();
                    }
                }
            }
            // Ending drifts
            if (turnState == TurningState.InTurnEnd)
            {
                if (HtrControls.DriftUp || HtrDebug.Inst.autoPlay)
                {
                    if (!SpunOut)
                    {
                        turnState = TurningState.NotTurning;
                        EndDrift();
                        UI_HUD.Inst.DriftEnd();
                        if (SpunOut)
                            return;
                        if (boostTurnsRemaining > 0)
                        {
                            boostTurnsRemaining--;
                            if (boostTurnsRemaining == 0)
                                EndBonus();
                        }
                    }
                }
            }
            // Too late check
            else if (turnState == TurningState.InTurn && HtrControls.DriftUp && !HtrDebug.Inst.autoPlay)
            {
                turnState = TurningState.NotTurning;
                turnFailed = true;
                EndDrift();
                UI_HUD.Inst.DriftEnd();
                if (SpunOut)
                    return;
            }
            // Normal acceleration
            else if (turnState == TurningState.NotTurning)
            {
                if (!initialInput)
                    initialInput = true;
                Speed += HtrGame.Inst.accelleration * HtrInventory.SpeedMultiplier * RemoteSync.BaseSpeed * Time.fixedDeltaTime;
            }
        }

        // Also keeps Boost's extra speed within MaxSpeed, which includes boostAmount.
        Speed = Mathf.Clamp(Speed, 0f, MaxSpeed);
        // CurrentTrackProgress wraps every lap, while TotalTrackProgress keeps counting the whole
        // run.
        CurrentTrackProgress += Speed * Time.fixedDeltaTime;
        TotalTrackProgress += Speed * Time.fixedDeltaTime;
        
        foreach(ScrollingUVs uv in speedLinesScrollingUvs)
        {
            uv.speed = Vector2.down * Speed * HtrGame.Inst.speedLinesSpeedMultiplier;
        }

        // Check if new lap
        if (CurrentTrackProgress > HtrLevel.CurrentTrack.Spline.TotalLength)
        {
            CurrentTrackProgress -= HtrLevel.CurrentTrack.Spline.TotalLength;
            HtrLevel.Inst.TrackFinished();
        }

        // Bonus score
        if (boosting)
            UI_HUD.Inst.AddScore(HtrGame.Inst.scorePerDrift * Speed * Time.fixedDeltaTime * (BonusActive ? HtrGame.Inst.comboScoreMultiplier : 1f) * HtrGame.ComboLength);

        // Spline position work
        bool beginJump;
        // beginJump is reported by the spline for points that lie in a jump section.
        Vector3 newPosition = HtrLevel.CurrentTrack.Spline.GetPointDistance(CurrentTrackProgress, out beginJump);

        // Beginning a jump
        if (beginJump && !jumping)
        {
            jumpVel = (newPosition - lastPos) / Time.fixedDeltaTime;
            jumpSpeed = jumpVel.magnitude;
            jumping = true;
            HtrCamera.Inst.JumpLaunchEffects();
            animator.SetBool("Jump", true);
            followEffects.transform.SetParent(null);
        }

        if (jumping)
        {
            // Gravity is scaled by the launch speed squared. For a ballistic arc over flat ground,
            // this cancels launch speed out of the horizontal range.
            jumpVel += Vector3.down * HtrGame.Inst.jumpGravity * jumpSpeed * jumpSpeed * Time.fixedDeltaTime;
            Vector3 predictedPos = transform.position + jumpVel * Time.fixedDeltaTime;
            // New jump position will be below the track position, so complete potential jump
            if (predictedPos.y <= newPosition.y && !beginJump)
            {
                boosting = false;
                UI_HUD.Inst.DriftEnd(true);
                animator.SetBool("Jump", false);
                animator.SetTrigger("Land0" + UnityEngine.Random.Range(1, 4));
                jumping = false;
                SetTrailActive(false);
                smoothedIncline = 0f;
                followEffects.gameObject.SetActive(false);
                followEffects.transform.SetParent(transform);
                followEffects.transform.localPosition = HtrGame.Inst.followEffectsPrefab.transform.localPosition;
                followEffects.transform.localRotation = Quaternion.identity;
                followEffects.gameObject.SetActive(true);
                HtrCamera.Inst.JumpLandEffects();
                if (!HtrDebug.Inst.disablePfx)
                {
                    landPfx.Play();
                    AudioController.Play("Game_Land");
                }
                if (animator)
                    animator.SetTrigger("Land");
            }
            else
                newPosition = CustUtils.SetY(newPosition, predictedPos.y);
        }

        // dir is this step's displacement. It drives turning, pitch and the crash velocity in
        // ApplyCrashPhysics.
        dir = newPosition - lastPos;
        transform.position = newPosition;

        // Turning work
        if (dir.magnitude > 0f && lastDir.magnitude > 0f)
        {
            // How much have we turned?
            turnDelta = Vector3.Angle(CustUtils.SetY(dir, 0f), CustUtils.SetY(lastDir, 0f));
            if (turnDelta > 90f)
                turnDelta = 0f;
            // For example, with lastDir (0,0,1) and dir (1,0,1), the cross product's y is -1, so
            // turnDeltaRight is false, and turnAngle grows by 45 degrees toward +x.
            turnDeltaRight = Vector3.Cross(CustUtils.SetY(dir, 0f), CustUtils.SetY(lastDir, 0f)).y > 0f;
            turnAngle += turnDeltaRight ? -turnDelta : turnDelta;

            // turnSmoothing is the fraction of the gap closed each step: 0.1 moves 10 percent of
            // the way toward turnAngle.
            SmoothedRotation = Mathf.Lerp(SmoothedRotation, turnAngle, HtrGame.Inst.turnSmoothing);
            lastTurnAngle = turnAngle;
            // Read only by ApplyCrashPhysics, to set the spin after a crash.
            turnForce = turnDelta * Speed;

            if (jumping)
            {
                // In the air, pitch turns toward the travel direction at no more than
                // jumpRotationAmount degrees per second.
                smoothedIncline = Quaternion.RotateTowards(transform.rotation, Quaternion.LookRotation(dir), HtrGame.Inst.jumpRotationAmount * Time.fixedDeltaTime).eulerAngles.x;
            }
            else
            {
                // Incline work
                smoothedIncline = Quaternion.LookRotation(dir, Vector3.up).eulerAngles.x;
            }
        }

        // Uses the distance actually moved, so wheel spin matches ground speed, jumps included.
        RotateWheels((transform.position - lastPos).magnitude);

        if (Speed > 0f)
        {
            // The skid sound starts and stops only on the step where skidding changes.
            skidding = Mathf.Abs(drift) >= HtrGame.Inst.driftSkidAngle;
            if (skidding)
            {
                if (!lastSkidding)
                    AudioController.Play("Car_Drifting");
            }
            else
            {
                if (lastSkidding)
                    AudioController.Stop("Car_Drifting");
            }
            // Rotation is applied only while moving, so a stopped car keeps its last heading.
            transform.rotation = Quaternion.Euler(smoothedIncline, SmoothedRotation, 0);
        }
        driftTransform.localRotation = Quaternion.Euler(0, drift, 0);
        for (int i = 0; i < wheelTransforms.Length; i++)
            wheelTransforms[i].localRotation = Quaternion.Euler(wheelRot, wheelTransforms[i].name.Contains("Rear") ? 0f : steering, 0f);
        tiltTransform.localRotation = Quaternion.Euler(0, 0, tilt);

        lastSpeed = Speed;
        lastDir = dir;
        lastPos = transform.position;
        lastSkidding = skidding;

        // Score for being within a drift
        if (turnState == TurningState.InTurn || turnState == TurningState.InTurnEnd)
            UI_HUD.Inst.AddScore(HtrGame.Inst.scorePerDrift * Speed * Time.fixedDeltaTime * (BonusActive ? HtrGame.Inst.comboScoreMultiplier : 1f) * HtrGame.ComboLength);

        // Scroll skybox
        if (!HtrDebug.Inst.disableSkybox)
            HtrGame.Skybox.UpdateSkybox();

        // Drift line
        if (turnState == TurningState.InTurn || turnState == TurningState.InTurnEnd)
        {
            if (!HtrTrailer.Active)
            {
                // Travel is the distance covered since the drift started. endPos is that far
                // behind the car along its current heading.
                float travel = CurrentTrackProgress - driftStartDist;
                Vector3 endPos = transform.position + transform.rotation * Vector3.back * travel;
                Vector3 diff = endPos - HtrCamera.Cam.transform.position;
                
                // Debug.DrawRay shows only in the editor's scene view.
                Debug.DrawRay(HtrCamera.Cam.transform.position, diff, Color.green);
                Debug.DrawRay(HtrCamera.Cam.transform.position, CustUtils.SetY(HtrCamera.Cam.transform.forward, 0f), Color.red);

                float angle = Vector3.Angle(CustUtils.SetY(HtrCamera.Cam.transform.forward, 0f), diff);
                // The line is sized from the angle between the camera's flat forward and the ray
                // to endPos. For example, 10 degrees with a travel of 20 and a parent scale of 1
                // gives a length of about 3.5. Once the travel passes the camera's distance behind
                // the car, the length is fixed at 60.
                float length = Mathf.Tan(CustUtils.ToRadians(angle)) * travel / driftLine.transform.parent.lossyScale.y;
                if (length > 0f && travel < -HtrCamera.Inst.inGamePosition.z)
                    driftLine.transform.localScale = CustUtils.SetY(driftLine.transform.localScale, length);
                else
                    driftLine.transform.localScale = CustUtils.SetY(driftLine.transform.localScale, 60f);

                // Moved by half its scaled length along local y as it grows.
                driftLine.transform.localPosition = CustUtils.SetY(driftLine.transform.localPosition, -driftLine.transform.localScale.y / 2f);

                driftLine.transform.localRotation = HtrGame.Inst.driftLinePrefab.transform.localRotation;
            }
        }
    }

    /// <summary>
    /// For example, a wheelRadius of 0.35 gives a circumference of about 2.2, so moving 1.1 units
    /// adds 180 degrees. The modulo keeps the angle within one turn.
    /// </summary>
    public void RotateWheels(float deltaPos)
    {
        float circumference = 2f * Mathf.PI * wheelRadius;
        wheelRot += deltaPos / circumference * 360f;
        wheelRot %= 360f;
        for (int i = 0; i < wheelTransforms.Length; i++)
            wheelTransforms[i].localRotation = Quaternion.Euler(wheelRot, 0f, 0f);
    }

    /// <summary>
    /// Over tapSectionSuccessSpeedDuration, boostAmount follows the curve from 0 toward
    /// tapSectionSuccessExtraSpeed. Speed is pinned to the raised MaxSpeed on every tick and at the
    /// end, so no acceleration is needed.
    /// </summary>
    private void Boost()
    {
        SetTrailActive(true);
        HtrCamera.Inst.BoostEffects();
        UI_HUD.Inst.Popup("Boost Initiated", UI_HUD.PopupType.Normal, 1f, false);
        AudioController.Play("Game_Boost");

        StartCoroutine(CustUtils.TimerLoop(HtrGame.Inst.tapSectionSuccessSpeedDuration, t =>
        {
            boostAmount = Mathf.Lerp(0f, HtrGame.Inst.tapSectionSuccessExtraSpeed, HtrGame.Inst.tapSectionSuccessSpeedCurve.Evaluate(t));
            Speed = MaxSpeed;
        }, () => { Speed = MaxSpeed; }));
    }

    /// <summary>
    /// A turn is armed only from NotTurning and only while the car has not spun out. Its direction
    /// sets both the drift side and TurningRight.
    /// </summary>
    public void TurnStartEnter(TurnTriggerStart turn)
    {
        if (turnState == TurningState.NotTurning && !SpunOut)
        {
            turnAttempted = false;
            currentTurnTrigger = turn;
            turnTriggerRight = turn.rightTurn;
            turnState = TurningState.InTurnStart;
            driftRight = turn.rightTurn;
            UI_HUD.Inst.CheckTimerStart();
            HtrNuf.Inst.CheckNufDriftStart();
        }
    }

    /// <summary>
    /// Leaving the start zone with DriftUp still true fails the turn. The combo falls back to the
    /// base score multiplier, and it is reported only on the first failure. The turn can still be
    /// recovered, because FixedUpdate starts a drift on a later false DriftUp.
    /// </summary>
    public void TurnStartExit()
    {
        if (HtrControls.DriftUp && !SpunOut && !HtrDebug.Inst.autoPlay)
        {
            HtrGame.ComboLength = (int)HtrInventory.ScoreMultiplier;
            if (!turnFailed)
                UI_HUD.Inst.UpdateCombo(false);
            turnFailed = true;
            turnState = TurningState.NotTurning;
            UI_HUD.Inst.DriftEnd();
        }
    }

    /// <summary>
    /// Switches an active drift into its over-drift phase, easing the angle past maxDriftAngle
    /// toward overDriftAngle over driftOverTime. The tutorial check runs whether or not a drift is
    /// active.
    /// </summary>
    public void TurnEndEnter(TurnTriggerEnd turn)
    {
        if (turnState == TurningState.InTurn && !SpunOut)
        {
            currentTurnTrigger = turn;
            turnState = TurningState.InTurnEnd;

            if (driftIe != null)
                StopCoroutine(driftIe);
            StartCoroutine(driftIe = CustUtils.TimerLoop(HtrHandling.Inst.driftOverTime, SetDriftOver, OverDrift));
        }
        HtrNuf.Inst.CheckNufDriftEnd();
    }
    /// <summary>
    /// Still drifting when the end zone is left means too late: after the tutorial, that spins out.
    /// During the tutorial, the drift just ends. If no drift started in this turn at all, it is a
    /// miss and also spins out. Only outside those cases are the turn flags cleared for the next
    /// turn.
    /// </summary>
    public void TurnEndExit()
    {
        if (HtrGame.CurrentState != HtrGame.State.Game)
            return;
        bool tooLate = false;
        if (turnState == TurningState.InTurnEnd || turnState == TurningState.InTurn)
        {
            if (!SpunOut && !HtrGame.PauseCooldown && HtrNuf.S_NufCompleted)
            {
                UI_HUD.Inst.Popup("TOO LATE!", UI_HUD.PopupType.Bad, 0f, false);
                VOHandler.Inst.TriggerVO("VO_TooLate");
                SpinOut();
                tooLate = true;
            }
        }
        if (turnState == TurningState.InTurnEnd || turnState == TurningState.InTurn)
        {
            if (!SpunOut && !HtrGame.PauseCooldown && !HtrNuf.S_NufCompleted)
                EndDrift();
        }
        if (!tooLate)
        {
            turnState = TurningState.NotTurning;
            UI_HUD.Inst.DriftEnd();
        }

        if (!turnAttempted && !HtrGame.PauseCooldown && HtrNuf.S_NufCompleted)
        {
            UI_HUD.Inst.Popup("MISS!", UI_HUD.PopupType.Bad, 0f, false);
            VOHandler.Inst.TriggerVO("VO_TooSoon");
            SpinOut();
            return;
        }
        turnFailed = false;
        turnAttempted = false;
    }

    /// <summary>
    /// Ignored unless the car is in NotTurning, so a tap zone cannot interrupt a drift or boost
    /// zone.
    /// </summary>
    public void TapTriggerEnter(bool lastTapTrigger, bool triggerBoost)
    {
        if (turnState == TurningState.NotTurning)
        {
            turnState = TurningState.InTapTrigger;
            this.lastTapTrigger = lastTapTrigger;
            this.triggerBoost = triggerBoost;

            HtrNuf.Inst.CheckNufTap();
        }
    }

    /// <summary>
    /// Leaving the zone still in InTapTrigger means the tap never completed, which spins out once
    /// the tutorial is done. The last zone of a section always resets the miss flag and tap counter
    /// for the next section.
    /// </summary>
    public void TapTriggerExit(bool lastZoneOfSection)
    {
        if (turnState == TurningState.InTapTrigger && HtrNuf.S_NufCompleted)
        {
            turnState = TurningState.NotTurning;
            tapSectionFailed = true;
            CurrentTap = 0;

            HtrCamera.Inst.TapTriggerMiss();
            SpinOut();
        }

        if (lastZoneOfSection)
        {
            tapSectionFailed = false;
            CurrentTap = 0;
        }
    }

    public void BoostStartEnter()
    {
        if (turnState == TurningState.NotTurning)
            turnState = TurningState.InBoostZoneStart;
    }

    public void BoostStartExit()
    {
        if (turnState == TurningState.InBoostZoneStart)
            turnState = TurningState.NotTurning;
    }

    public void BoostEndEnter()
    {
        if (turnState == TurningState.InBoostZone)
            turnState = TurningState.InBoostZoneEnd;
    }

    /// <summary>
    /// t runs from 0 to 1. For example, with a maxDriftAngle of 40, t = 0.5 on a left drift gives a
    /// NormalisedDrift of -0.5 and a drift of -20 degrees.
    /// </summary>
    private void SetDrift(float t)
    {
        NormalisedDrift = driftRight ? t : -t;
        drift = HtrGame.Inst.maxDriftAngle * NormalisedDrift;
        steering = HtrGame.Inst.maxSteeringAngle * NormalisedDrift;
    }

    /// <summary>
    /// Steering is left at its full value. For example, a max of 40, an over-drift angle of 55 and
    /// a curve value of 0.5 give 47.5 degrees.
    /// </summary>
    private void SetDriftOver(float t)
    {
        NormalisedDrift = driftRight ? 1f : -1f;
        drift = Mathf.Lerp(HtrGame.Inst.maxDriftAngle, HtrGame.Inst.overDriftAngle, HtrHandling.Inst.driftOverCurve.Evaluate(t)) * NormalisedDrift;
    }

    /// <summary>
    /// maxDriftOut already carries the drift's sign, so the angle eases between zero and wherever
    /// the drift was when it ended.
    /// </summary>
    private void SetDriftBack(float t)
    {
        NormalisedDrift = driftRight ? t : -t;
        drift = Mathf.Lerp(0f, maxDriftOut, t);
    }

    private void FullDrift() { SetDrift(1f); }
    private void OverDrift() { SetDriftOver(1f); }
    /// <summary>
    /// Zeroes the drift, steering and NormalisedDrift, then plays the end animation for the current
    /// rating and side.
    /// </summary>
    private void NoDrift()
    {
        SetDrift(0f);
        if (animator)
            animator.SetTrigger(driftRight ? HtrGame.Inst.driftEndAnimNameRight[rating] : HtrGame.Inst.driftEndAnimNameLeft[rating]);
    }

    private void EndDriftSwitch()
    {
        driftRight = !driftRight;
        StartCoroutine(driftIe = CustUtils.TimerLoop(HtrHandling.Inst.driftSwitchTime / 2f, SetDrift, NoDrift, true));
    }

    /// <summary>
    /// Any running drift timer is stopped, then the angle eases out to full over driftOutTime and
    /// holds there through FullDrift. driftStartDist is where the drift line measures from.
    /// </summary>
    private void StartDrift()
    {
        Drifting = true;
        if (driftIe != null)
            StopCoroutine(driftIe);
        StartCoroutine(driftIe = CustUtils.TimerLoop(HtrHandling.Inst.driftOutTime, SetDrift, FullDrift));
        SetTrailActive(true);
        followEffects.SetState(BonusActive ? EffectArray.TrailEffectState.ComboDrifting : EffectArray.TrailEffectState.Drifting);

        if (!HtrTrailer.Active)
        {
            driftLine.gameObject.SetActive(true);
            driftLine.transform.SetParent(driftLineLocator);
            driftLine.transform.localPosition = Vector3.zero;
            driftLine.transform.localRotation = HtrGame.Inst.driftLinePrefab.transform.localRotation;
        }

        HtrGame.Inst.speedLinesVfx.SetActive(true);

        AudioController.Play("Drift_Gear");
        AudioController.Play("Drift_Rev");

        driftStartDist = CurrentTrackProgress;
    }
    
    /// <summary>
    /// maxDriftOut captures the current angle, which may already be in over-drift, so the return
    /// timer eases back from there. Rating 1 marks a drift that failed at the start or was released
    /// too late.
    /// </summary>
    private void EndDrift()
    {
        if (driftIe != null)
            StopCoroutine(driftIe);
        maxDriftOut = drift;
        StartCoroutine(driftIe = CustUtils.TimerLoop(HtrHandling.Inst.driftInTime, SetDriftBack, NoDrift, true));
        // The common stop also plays the ping.
        StopCommonDriftEffects();

        rating = turnFailed ? 1 : 0;
        followEffects.SetState(BonusActive ? EffectArray.TrailEffectState.ComboDriving : EffectArray.TrailEffectState.Driving);
        if (!HtrDebug.Inst.disablePfx)
        {
            if (driftEndPfx[rating])
                driftEndPfx[rating].Play();
        }
        HtrCamera.Inst.Shake(HtrGame.Inst.driftEndShakeMagnitudes[rating], HtrGame.Inst.driftEndShakeDurations[rating]);
        
        switch (rating)
        {
            // A successful drift plays the perfect feedback and grows the combo.
            case 0: // Successful drift
                AudioController.Play("Perfect");
                perfectAudioLastPlayTime = Time.time;
                AudioController.GetAudioItem("Good")._lastChosen = -1;
                HtrCamera.Inst.DriftEndFovPulse(HtrCamera.FeedbackType.Perfect);
                UI_HUD.Inst.AddToCombo();
                UI_HUD.Inst.UpdateCombo(true);
                break;

            // A late or failed drift resets the combo to the base score multiplier. The cast
            // truncates it, so 1.5 becomes 1.
            case 1: // Too late
                AudioController.Play("Bad");
                AudioController.Play("Bad_Skid");
                goodAudioLastPlayTime = Time.time;
                if (HtrGame.ComboLength > 1)
                    UI_HUD.Inst.UpdateCombo(false);
                HtrGame.ComboLength = (int)HtrInventory.ScoreMultiplier;
                AudioController.GetAudioItem("Perfect")._lastChosen = -1;
                HtrCamera.Inst.DriftEndFovPulse(HtrCamera.FeedbackType.Pass);
                HtrEnvironment.Inst.PulseFollowLine();
                break;

            case 2: // Too early
                AudioController.Play("Bad");
                AudioController.Play("Bad_Skid");
                AudioController.GetAudioItem("Good")._lastChosen = -1;
                AudioController.GetAudioItem("Perfect")._lastChosen = -1;
                if (HtrGame.ComboLength > 1)
                    UI_HUD.Inst.UpdateCombo(false);
                HtrGame.ComboLength = (int)HtrInventory.ScoreMultiplier;
                HtrEnvironment.Inst.PulseFollowLine();
                if (HtrGame.LastRating == 2 && !HtrGame.PauseCooldown)
                {
                    SpinOut();
                    return;
                }

                break;
        }

        // Stored on HtrGame so the next drift can compare against it.
        HtrGame.LastRating = rating;
        Drifting = false;
    }

    /// <summary>
    /// The drift line is detached into the world, so it stays where the drift ended until the next
    /// StartDrift re-parents it.
    /// </summary>
    private void StopCommonDriftEffects()
    {
        SetTrailActive(false);
        driftLine.transform.SetParent(null);
        HtrGame.Inst.speedLinesVfx.SetActive(false);
        AudioController.Play("Ping");
    }

    /// <summary>
    /// Activating reuses the current trail or spawns the trail selected in the inventory.
    /// Deactivating detaches the trail and destroys it after trailDestroyDelay. That timer runs on
    /// HtrGame, because Unity stops a destroyed object's coroutines and this car can be destroyed
    /// first.
    /// </summary>
    public void SetTrailActive(bool active)
    {
        if(HtrDebug.Inst.disableTrails)
        {
            return;
        }
        if (exhaustPfx)
            exhaustPfx.SetActive(active);
        if (active)
        {
            if (currentTrail)
                currentTrail.gameObject.SetActive(true);
            else
                ApplyTrail(HtrInventory.S_SelectedCar.GetSelectedItem(HtrInventory.SlotType.Trail).asset as GameObject);
        }
        else
        {
            if (currentTrail)
                currentTrail.transform.parent = null;
            HtrGame.Inst.StartCoroutine(DelayedDestroy(HtrGame.Inst.trailDestroyDelay, currentTrail));
            currentTrail = null;
        }
    }

    /// <summary>
    /// The object is checked again after the wait, because it may already have been destroyed.
    /// </summary>
    IEnumerator DelayedDestroy(float delay, GameObject go)
    {
        yield return new WaitForSeconds(delay);
        if(go)
        {
            Destroy(go);
        }
    }

    private void StartBonus()
    {
        BonusActive = true;
        boostTurnsRemaining = HtrGame.Inst.boostTurns + 1;
        boostPfx.Play();
        HtrLevel.Inst.SwitchTrackBonus(true);
        followEffects.SetState(EffectArray.TrailEffectState.ComboDriving);
    }

    /// <summary>
    /// Clears the bonus state, resets the combo to the base score multiplier, and returns the track
    /// and follow effects to normal.
    /// </summary>
    private void EndBonus()
    {
        BonusActive = false;
        HtrGame.ComboLength = (int)HtrInventory.ScoreMultiplier;
        boostPfx.Stop();
        HtrLevel.Inst.SwitchTrackBonus(false);
        followEffects.SetState(EffectArray.TrailEffectState.Driving);
    }

    /// <summary>
    /// Ignored on the end-of-run screen once a continue is ready.
    /// </summary>
    public void SpinOut(float boostMultipler = 1f)
    {
        if (HtrGame.CurrentState == HtrGame.State.Eor && UI_Continue.Inst.readyToContinue)
            return;
        Die();
    }

    /// <summary>
    /// The SpunOut guard makes this run once per life. The speed lines are handed to HtrGame and
    /// detached before Crash destroys the car, and disabling the component stops FixedUpdate.
    /// </summary>
    public void Die()
    {
        if (!SpunOut)
        {
            UI_HUD.Inst.HideTickers();
            UI_HUD.Inst.StopTimer();
            HtrGame.SpeedLines = speedLinesScrollingUvs[0].transform.parent.gameObject;
            HtrGame.SpeedLines.transform.SetParent(null);
            SpunOut = true;
            HtrGame.Inst.StartRestartTimeout();
            HtrCamera.Inst.DriftEndFovPulse(HtrCamera.FeedbackType.Fail);
            AudioController.Stop("Engine_Lp");
            AudioController.Stop("Car_Drifting");
            AudioController.Play("Car_SpinOut");
            AudioController.GetAudioItem("Good")._lastChosen = -1;
            followEffects.SetState(EffectArray.TrailEffectState.Off);
            if (currentTrail)
                Destroy(currentTrail);
            StopCommonDriftEffects();

            Crash();
            TenjinHandler.DeathMilstones();
            enabled = false;
        }
    }

    /// <summary>
    /// The Crashed guard keeps this to one run. Obstacle hits call it directly, so SpunOut can
    /// remain false. The end-of-run delay is scheduled on HtrGame, and the explosion and death mark
    /// go into DestroyOnReset, because this object destroys itself at the end.
    /// </summary>
    public void Crash()
    {
        if (!Crashed)
        {
            Crashed = true;
            AnalyticsEvent.LevelFail("track", new Dictionary<string, object>
            {
                {"playerLevel", HtrGame.S_Level},
                {"distance", TotalTrackProgress},
                {"timePlayed", UI_HUD.TimeElapsed},
                {HtrGame.InMultiplayer ? "score" : "score_single", UI_HUD.Score},
                {"totalSpeed", MaxSpeed},
                { "speedMult", HtrInventory.SpeedMultiplier },
                {"triggerSize", HtrInventory.ExtraTime},
                {"scoreMult", HtrInventory.ScoreMultiplier}
            });
            UI_HUD.Inst.StopTimer();
            HtrGame.Inst.StartCoroutine(CustUtils.Delay(UI_EOR.Inst.eorTriggerDelay, HtrGame.Inst.Eor));
            GameObject pfx = Instantiate(HtrGame.Inst.explosionPfx, artParentObject.transform.position + Vector3.up * explosionOffsetY, transform.rotation);
            HtrGame.DestroyOnReset.Add(pfx);
            GameObject deathMark = Instantiate(HtrGame.Inst.deathLine, CustUtils.AddY(transform.position, 0.175f), transform.rotation);
            HtrGame.DestroyOnReset.Add(deathMark);
            if (currentTrail)
                Destroy(currentTrail);
            AudioController.Stop(engineSound);
            AudioController.Stop("Car_Drifting");
            AudioController.Play("Car_Explosion");
            followEffects.SetState(EffectArray.TrailEffectState.Off);
            LastDeath = DateTime.Now;

            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Velocity is the last step's displacement per second: 0.5 units over a 0.02 s step gives 25
    /// units per second, times boostMultiplier. The spin's sign follows turnDeltaRight.
    /// </summary>
    public void ApplyCrashPhysics(Rigidbody rb, float boostMultiplier = 1f)
    {
        rb.isKinematic = false;
        rb.useGravity = true;
        rb.velocity = dir / Time.fixedDeltaTime * boostMultiplier;
        rb.angularVelocity = Vector3.up * 1000f * (turnForce / (turnDeltaRight ? -Time.fixedDeltaTime : Time.fixedDeltaTime));
    }

    /// <summary>
    /// Only colliders tagged "Obstacle" crash the car.
    /// </summary>
    private void OnCollisionEnter(Collision c)
    {
        if (c.collider.tag == "Obstacle")
            Crash();
    }

    // Decals and Kits

    public void ApplyPaintJob(Material mat)
    {
        if (mat)
        {
            currentMaterial = mat;
            SetKitMaterials(frontBodyRenderers, mat);
            SetKitMaterials(midBodyRenderers, mat);
            SetKitMaterials(backBodyRenderers, mat);
        }
    }

    public void ReapplyPaintJob()
    {
        ApplyPaintJob(currentMaterial);
    }

    /// <summary>
    /// Each wheel renderer ends up with exactly two materials: its current first material and the
    /// rim material. Any further slots are dropped.
    /// </summary>
    public void ApplyRims(Material mat)
    {
        if (mat)
        {
            for (int i = 0; i < WheelRenderers.Length; i++)
            {
                Material[] mats = new Material[] { WheelRenderers[i].sharedMaterials[0], mat };
                WheelRenderers[i].sharedMaterials = mats;
            }
        }
    }

    /// <summary>
    /// A null material hides the decal renderer; any other material shows it and assigns that
    /// material.
    /// </summary>
    public void ApplyDecal(Material mat)
    {
        if (decalRenderer)
        {
            decalRenderer.enabled = mat;
            if (mat)
                decalRenderer.material = mat;
        }
    }

    /// <summary>
    /// A debug trail override replaces the prefab. The old trail is destroyed first, so without a
    /// prefab or trailTransform the car is left with no trail.
    /// </summary>
    public void ApplyTrail(GameObject prefab)
    {
        if(HtrDebug.Inst.disableTrails)
        {
            return;
        }
        if(HtrDebug.Inst.trailOverride)
        {
            prefab = HtrDebug.Inst.trailOverride;
        }
        
        if (currentTrail)
            Destroy(currentTrail);
        if (prefab && trailTransform)
        {
            currentTrail = Instantiate(prefab, trailTransform).gameObject;
            currentTrail.transform.localPosition = Vector3.zero;
            currentTrail.transform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// Index -1 hides every kit and skips repainting. Any other index shows only that kit and then
    /// reapplies the stored paint.
    /// </summary>
    public void ApplyFrontBodyKit(int index)
    {
        for (int i = 0; i < frontBodyKits.Length; i++)
            frontBodyKits[i].SetActive(i == index);
        if (index != -1)
            ReapplyPaintJob();
    }

    public void ApplyMidBodyKit(int index)
    {
        for (int i = 0; i < midBodyKits.Length; i++)
            midBodyKits[i].SetActive(i == index);
        if (index != -1)
            ReapplyPaintJob();
    }

    public void ApplyBackBodyKit(int index)
    {
        for (int i = 0; i < backBodyKits.Length; i++)
            backBodyKits[i].SetActive(i == index);
        if (index != -1)
            ReapplyPaintJob();
    }

    public void FlashPart(HtrInventory.SlotType slot)
    {
    }

    public void FlashPart(Renderer partRenderer)
    {
    }

    /// <summary>
    /// currentTrail must exist when trails are enabled.
    /// </summary>
    public void SetTrailEnabled(bool enabled)
    {
        if (!HtrDebug.Inst.disableTrails)
            currentTrail.gameObject.SetActive(enabled);
    }

    /// <summary>
    /// Renderer.materials returns per-renderer copies. Only slots whose name contains "Carpaint_"
    /// are replaced, so a paint material needs that marker in its own name for later repaints to
    /// find the slot again.
    /// </summary>
    void SetKitMaterial(Renderer r, Material mat)
    {
        Material[] newMats = new Material[r.materials.Length];
        for (int i = 0; i < newMats.Length; i++)
            newMats[i] = r.materials[i].name.Contains("Carpaint_") ? mat : r.materials[i];
        r.materials = newMats;
    }

    void SetKitMaterials(Renderer[] rs, Material mat)
    {
        for (int i = 0; i < rs.Length; i++)
            SetKitMaterial(rs[i], mat);
    }

    /// <summary>
    /// Shows the selected body section in the current paint and the other two in the garage's
    /// disabled-panel material. Other slot types change nothing.
    /// </summary>
    public void SetButtonDisplayMode(HtrInventory.SlotType slot)
    {
        switch (slot)
        {
            case HtrInventory.SlotType.Front:
                SetKitMaterials(frontBodyRenderers, currentMaterial);
                SetKitMaterials(midBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                SetKitMaterials(backBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                break;

            case HtrInventory.SlotType.Middle:
                SetKitMaterials(frontBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                SetKitMaterials(midBodyRenderers, currentMaterial);
                SetKitMaterials(backBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                break;

            case HtrInventory.SlotType.Back:
                SetKitMaterials(frontBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                SetKitMaterials(midBodyRenderers, UI_Garage.Inst.disabledPanelMaterial);
                SetKitMaterials(backBodyRenderers, currentMaterial);
                break;
        }
    }

    public void SetLightsEnabled(bool enable)
    {
        for (int i = 0; i < exhaustTrails.Count; i++)
            exhaustTrails[i].SetActive(enable);
        for (int i = 0; i < headLightTrails.Count; i++)
            headLightTrails[i].SetActive(enable);
        for (int i = 0; i < tailLightTrails.Count; i++)
            tailLightTrails[i].SetActive(enable);
    }

    /// <summary>
    /// Static, so the flags can be cleared after Crash has destroyed the car.
    /// </summary>
    public static void ResetCrashFlags()
    {
        SpunOut = false;
        Crashed = false;
    }

    /// <summary>
    /// The drift line and trail can be detached from the car, so they are destroyed explicitly
    /// along with it.
    /// </summary>
    private void OnDestroy()
    {
        if (driftLine)
            Destroy(driftLine.gameObject);

        if (currentTrail)
            Destroy(currentTrail);
    }
}
