/*
 * Drives the gameplay camera. LateUpdate keeps a pivot on the player and places the camera at
 * inGamePosition plus two effect offsets, shakeOffset and dropOffset. Each effect method starts a
 * CustUtils.TimerLoop coroutine, which calls a per-step callback with t, and the matching second
 * callback restores the resting value. The effects share shakeOffset, dropOffset, Cam.fieldOfView
 * and Time.timeScale, and fovPulse stops the drift FOV from overwriting a running pulse. Reset has
 * to run once before gameplay, because it sets Cam, origRot and origFov, which LateUpdate and
 * every FOV effect read.
 */
using System.Collections;

using UnityEngine;

public class HtrCamera : MonoSingleton<HtrCamera>
{
    public enum FeedbackType
    {
        Perfect,
        Pass,
        Fail
    }

    [SerializeField] private Animator anim;

    [SerializeField] private Transform pivot;

    /// <summary>
    /// Animator trigger names; GameTransition picks one at random when no multiplayer intro is
    /// used.
    /// </summary>
    [SerializeField] private string[] introAnimNames;

    [SerializeField] private string[] jumpAnimNames;

    [SerializeField] private string[] landingAnimNames;

    [SerializeField] private Vector3 garagePosition;

    [SerializeField] private Vector3 garageRotation;

    /// <summary>
    /// Offset of the camera in the pivot's local space, to which LateUpdate adds shakeOffset and
    /// dropOffset.
    /// </summary>
    public Vector3 inGamePosition;

    [SerializeField] private Vector3 inGameRotation;

    [SerializeField] private AnimationCurve transitionCurve;

    /// <summary>
    /// Degrees of yaw and roll applied at full drift (NormalisedDrift of ±1), scaled linearly in
    /// between.
    /// </summary>
    [SerializeField] private float driftRotY;

    [SerializeField] private float driftRotZ;

    /// <summary>
    /// Lerp rate per second toward the target drift rotation. For example, 5 at a deltaTime of 0.02
    /// moves 10% of the remaining way each frame.
    /// </summary>
    [SerializeField] private float driftRotSmoothing;

    [SerializeField] private float driftFov;

    [SerializeField] private AnimationCurve shakeCurve;

    [SerializeField] private float boostFov;

    [SerializeField] private float boostFovInTime;

    [SerializeField] private float boostShakeMagnitude;

    [SerializeField] private AnimationCurve pulseCurve;

    /// <summary>
    /// The three driftExit arrays are indexed by the same typeIndex in DriftEndFovPulseCr, so they
    /// need matching lengths.
    /// </summary>
    [SerializeField] private float[] driftExitFovs;

    [SerializeField] private float[] driftExitFovPulseInTime;

    [SerializeField] private float[] driftExitFovPulseOutTime;

    [SerializeField] private GameObject localChallengeEffects;

    [Header("Tap Section Effects")]
    [SerializeField] private float tapTriggerEffectDuration;

    /// <summary>
    /// Indexed by HtrPlayer.CurrentTap, and the last entry is used for a successful final tap, so
    /// it needs at least as many entries as taps.
    /// </summary>
    [SerializeField] private float[] tapTriggerFov;

    [SerializeField] private float tapTriggerShakeMagnitude;

    [SerializeField] private float tapSectionEffectDuration;

    [SerializeField] private float tapSectionFov;

    [SerializeField] private float tapSectionShakeMagnitude;

    [SerializeField] private float tapSectionTimeScale;

    [SerializeField] private float jumpLandingEffectDuration;

    [SerializeField] private float jumpLandingShakeMagnitude;

    [SerializeField] private float jumpLandingRandomisation;

    [SerializeField] private float jumpLandingDropTime;

    [SerializeField] private AnimationCurve jumpLandingDropCurve;

    [SerializeField] private float jumpLandingDropY;

    [SerializeField] private float jumpLandingDropZ;

    [SerializeField] private float jumpLandingDropRangeX;

    public float introAnimDuration = 4;

    /// <summary>
    /// Camera rotation relative to the car, captured once so that the player's rotation times
    /// origRot reproduces inGameRotation.
    /// </summary>
    private Quaternion origRot;

    private float origFov;

    private Vector3 shakeOffset;

    private Vector3 dropOffset;

    private bool initialised;

    /// <summary>
    /// The previous frame's drift rotation, which the next frame lerps from; clearing it in Reset
    /// removes any leftover lean.
    /// </summary>
    private Quaternion lastDriftAdjust = Quaternion.identity;

    private float shakeLoopMagnitude;

    private float dropSidewaysDist;

    private AnimationCurve dropCurveX;
    private AnimationCurve dropCurveY;
    private AnimationCurve dropCurveZ;

    private Vector3 garageFinalPos;
    private Quaternion garageFinalRot;

    /// <summary>
    /// Accumulated extra pivot yaw while a trailer is active. It is never cleared here, so the
    /// offset persists afterwards.
    /// </summary>
    private float trailerRotation;

    private bool fovPulse;
    /// <summary>
    /// Handle of the running non-final tap FOV tween, kept so the next tap or miss can stop it.
    /// </summary>
    private IEnumerator fovIe;

    private float shakeMagnitude;

    public static Camera Cam { get; private set; }

    public void SetGaragePosition()
    {
        if (HtrGame.Player)
        {
            pivot.position = HtrGame.Player.transform.position;   
        }
        transform.position = garagePosition;
        transform.rotation = Quaternion.Euler(garageRotation);
    }

    /// <summary>
    /// Captures the camera's pivot-local position and world rotation as the start of the
    /// garage-to-game blend. It must run before SetGarageGameTransitionPosition is called.
    /// </summary>
    public void StoreGarageFinalPositions() {
        garageFinalPos = transform.localPosition;
        garageFinalRot = transform.rotation;
    }

    public void SetGarageGameTransitionPosition(float t) {
        // Both ends are local to the pivot, so the blend lands where LateUpdate will later place the
        // camera.
        transform.localPosition = Vector3.Lerp(garageFinalPos, inGamePosition, transitionCurve.Evaluate(t));
        transform.rotation = Quaternion.Lerp(garageFinalRot, Quaternion.Euler(inGameRotation), transitionCurve.Evaluate(t));
    }

    public void GameTransition(bool showIntroAnim)
    {
        // Zeroing drift first means LateUpdate applies no lean or drift FOV on the first gameplay
        // frames.
        HtrPlayer.NormalisedDrift = 0;
        anim.enabled = true;
        if (showIntroAnim)
        {
            if (HtrGame.InMultiplayer)
            {
                anim.SetTrigger("multiplayer");
            }
            else
            {
                anim.SetTrigger(introAnimNames.GetRandom());
            }
        }
        // The final in-game pose is applied one frame later through CustUtils.NextFrame, after the
        // animator has been enabled and triggered.
        StartCoroutine(CustUtils.NextFrame(() =>
        {
            transform.localPosition = inGamePosition;
            transform.rotation = Quaternion.Euler(inGameRotation);
        }));
    }

    public void Reset()
    {
        // The Camera component, origRot and origFov are set only on the first call. Later calls
        // only clear the drift smoothing, so origFov stays the FOV the camera had at first
        // initialisation.
        if (!initialised)
        {
            Cam = GetComponent<Camera>();
            origRot = Quaternion.Inverse(HtrGame.Player.transform.rotation) * Quaternion.Euler(inGameRotation);
            origFov = Cam.fieldOfView;
        }
        initialised = true;
        lastDriftAdjust = Quaternion.identity;
    }

    private void LateUpdate()
    {
        // In menu and garage states only the pivot follows the car, and the camera itself is left
        // untouched.
        if (HtrGame.CurrentState == HtrGame.State.MainMenu || HtrGame.CurrentState == HtrGame.State.Garage)
        {
            pivot.position = HtrGame.Player.transform.position;
            return;
        }

        // While crashed or spun out nothing is updated, so the camera holds its last pose.
        if (HtrGame.CurrentState != HtrGame.State.Garage //don't do drift rotation in garage, it's purely animated
            && HtrGame.Player
            && HtrGame.Player.transform
            && !HtrPlayer.Crashed
            && !HtrPlayer.SpunOut)
        {
            if (shakeLoopMagnitude > 0)
            {
                // The boost loop rolls a new offset every frame, within ±shakeLoopMagnitude on
                // each axis.
                shakeOffset = new Vector3(
                Random.Range(-shakeLoopMagnitude, shakeLoopMagnitude),
                Random.Range(-shakeLoopMagnitude, shakeLoopMagnitude),
                Random.Range(-shakeLoopMagnitude, shakeLoopMagnitude));
            }

            pivot.position = HtrGame.Player.transform.position;
            if (HtrTrailer.Active)
            {
                trailerRotation += HtrTrailer.Inst.trailerRotationSpeed * Time.deltaTime;
            }
            pivot.rotation = HtrGame.Player.transform.rotation * Quaternion.Euler(0, trailerRotation, 0);
            // The timed shake and drop coroutines only write the offsets, and this line is where
            // those offsets reach the camera.
            transform.localPosition = (inGamePosition + shakeOffset + dropOffset);
            // With a trailer active the rotation block is skipped, and the camera is turned only
            // by the pivot's accumulating yaw.
            if (!HtrTrailer.Active)
            {
                Quaternion driftAdjust = Quaternion.Lerp(lastDriftAdjust, Quaternion.Euler(0, driftRotY * HtrPlayer.NormalisedDrift, driftRotZ * HtrPlayer.NormalisedDrift), driftRotSmoothing * Time.deltaTime);
                // Drift FOV scales with absolute drift, for example origFov 60 and driftFov 70 at
                // drift -0.5 give 65. It is skipped while a pulse owns the FOV, and at zero drift
                // the FOV is left as is.
                if (!Mathf.Approximately(HtrPlayer.NormalisedDrift, 0) && !fovPulse)
                {
                    Cam.fieldOfView = Mathf.Lerp(origFov, driftFov, Mathf.Abs(HtrPlayer.NormalisedDrift));
                }
                transform.rotation = HtrGame.Player.transform.rotation * origRot * driftAdjust;
                // The heading correction uses the camera's forward and the direction to the player
                // with Y removed, so it concerns heading only, and it is applied after the drift
                // rotation.
                Quaternion lookAdjust = Quaternion.FromToRotation(transform.forward.SetY(0), (HtrGame.Player.transform.position - transform.position).SetY(0));
                transform.rotation = transform.rotation * lookAdjust;
                lastDriftAdjust = driftAdjust;
            }
        }
    }

    public void Shake(float magnitude, float duration)
    {
        // The magnitude is shared, so a second Shake before the first ends also changes the
        // strength of the first loop.
        shakeMagnitude = magnitude;
        StartCoroutine(CustUtils.TimerLoop(duration, SetShake, ResetShake));
    }

    private void SetShake(float t)
    {
        // For example, magnitude 0.2 with the curve at 0.5 gives a random offset within ±0.1 on
        // each axis.
        float curMagnitude = shakeMagnitude * shakeCurve.Evaluate(t);
        shakeOffset = new Vector3(
            Random.Range(-curMagnitude, curMagnitude),
            Random.Range(-curMagnitude, curMagnitude),
            Random.Range(-curMagnitude, curMagnitude));
    }

    private void ResetShake()
    {
        shakeOffset = Vector3.zero;
    }

    public void StartShakeLoop()
    {
        shakeLoopMagnitude = boostShakeMagnitude;
    }

    public void StopShakeLoop()
    {
        shakeLoopMagnitude = 0;
    }

    public void StartBoostFov()
    {
        StartCoroutine(CustUtils.TimerLoop(boostFovInTime, TransitionBoostFovIn, SetBoostFovIn));
    }

    public void EndBoostFov()
    {
        // Uses the same duration as the fade-in, and TransitionBoostFovOut runs the fade-in with 1
        // - t so the FOV goes from boostFov back to origFov.
        StartCoroutine(CustUtils.TimerLoop(boostFovInTime, TransitionBoostFovOut, SetBoostFovOut));
    }

    private void TransitionBoostFovIn(float t)
    {
        Cam.fieldOfView = Mathf.Lerp(origFov, boostFov, t);
    }

    private void SetBoostFovIn()
    {
        Cam.fieldOfView = boostFov;
    }

    private void TransitionBoostFovOut(float t)
    {
        TransitionBoostFovIn(1 - t);
    }

    private void SetBoostFovOut()
    {
        Cam.fieldOfView = origFov;
    }

    public void FovPulse(float targetFov, float duration)
    {
        this.targetFov = targetFov;

        StartCoroutine(CustUtils.TimerLoop(duration, SetFov, ResetFov));
    }

    private float targetFov;

    private void SetFov(float t)
    {
        // A curve value of 0 gives targetFov and 1 gives origFov, so pulseCurve should rise toward
        // 1 for the FOV to settle back.
        Cam.fieldOfView = Mathf.Lerp(targetFov, origFov, pulseCurve.Evaluate(t));
    }

    private void ResetFov()
    {
        Cam.fieldOfView = origFov;
    }
    
    public void DriftEndFovPulse(FeedbackType type)
    {
    }
    
    private IEnumerator DriftEndFovPulseCr(int typeIndex)
    {
        // While set, LateUpdate stops writing drift FOV. Each yield return StartCoroutine waits
        // for the previous phase, so the in and out tweens run one after the other.
        fovPulse = true;
        float curFov = Cam.fieldOfView;

        yield return StartCoroutine(CustUtils.TimerLoop(driftExitFovPulseInTime[typeIndex], (t) =>
        {
            // Eases from the FOV at the moment of the call, not from origFov, so no jump occurs if
            // drift had widened it.
            Cam.fieldOfView = Mathf.SmoothStep(curFov, driftExitFovs[typeIndex], t);
        }));
        yield return StartCoroutine(CustUtils.TimerLoop(driftExitFovPulseOutTime[typeIndex], (t) =>
        {
            Cam.fieldOfView = Mathf.SmoothStep(driftExitFovs[typeIndex], origFov, t);
        }));
        fovPulse = false;
    }

    public void StartBulletTime()
    {
        StartCoroutine(CustUtils.TimerLoop(pulseCurve.Duration(), SetTimeScale, ResetTimeScale));
    }

    private void SetTimeScale(float t)
    {
        // A curve value of 0 gives tapSectionTimeScale and 1 gives normal speed. For example, 0.3
        // with the curve at 0.5 gives 0.65.
        Time.timeScale = Mathf.Lerp(tapSectionTimeScale, 1, pulseCurve.Evaluate(t));
    }

    private void ResetTimeScale()
    {
        Time.timeScale = 1;
    }

    public void DropCamera()
    {
        // Each axis gets its own copy of the drop curve with key 1 shifted by its own random
        // amount, so the three axes move out of step.
        dropCurveX = jumpLandingDropCurve.ShiftKey(1, Random.Range(-jumpLandingRandomisation, jumpLandingRandomisation));
        dropCurveY = jumpLandingDropCurve.ShiftKey(1, Random.Range(-jumpLandingRandomisation, jumpLandingRandomisation));
        dropCurveZ = jumpLandingDropCurve.ShiftKey(1, Random.Range(-jumpLandingRandomisation, jumpLandingRandomisation));
        dropSidewaysDist = Random.Range(-jumpLandingDropRangeX, jumpLandingDropRangeX);
        StartCoroutine(CustUtils.TimerLoop(jumpLandingDropTime, SetDropOffset, ResetDropOffset));
    }

    private void SetDropOffset(float t)
    {
        // X is scaled by the random sideways distance, while Y and Z use the fixed drop amounts.
        dropOffset = new Vector3(dropSidewaysDist * dropCurveX.Evaluate(t), jumpLandingDropY * dropCurveY.Evaluate(t), jumpLandingDropZ * dropCurveZ.Evaluate(t));
    }

    private void ResetDropOffset()
    {
        dropOffset = Vector3.zero;
    }

    public void TapTriggerEffects(bool last, bool success)
    {
        Shake(tapTriggerShakeMagnitude, tapTriggerEffectDuration);
        // Stops the previous tween so two tweens do not write the FOV at once. The final-tap pulse
        // is not stored in fovIe, so it cannot be stopped here.
        if (fovIe != null)
        {
            StopCoroutine(fovIe);
        }
        float curFov = Cam.fieldOfView;
        if (last)
        {
            // On the last tap, success targets the final tapTriggerFov entry and failure targets
            // the current tap's entry, then the FOV eases back to origFov.
            StartCoroutine(TapEndFovPulseCr(success ? tapTriggerFov.Last() : tapTriggerFov[HtrPlayer.CurrentTap]));
        }
        else
        {
            StartCoroutine(fovIe = CustUtils.TimerLoop(tapTriggerEffectDuration, (t) =>
            {
                Cam.fieldOfView = Mathf.SmoothStep(curFov, tapTriggerFov[HtrPlayer.CurrentTap], t);
            }));
        }
    }

    private IEnumerator TapEndFovPulseCr(float fov)
    {
        fovPulse = true;
        float curFov = Cam.fieldOfView;
        // Each half takes half of tapTriggerEffectDuration, so the whole pulse matches the shake
        // started alongside it.
        yield return StartCoroutine(CustUtils.TimerLoop(tapTriggerEffectDuration / 2, (t) =>
        {
            Cam.fieldOfView = Mathf.SmoothStep(curFov, fov, t);
        }));
        yield return StartCoroutine(CustUtils.TimerLoop(tapTriggerEffectDuration / 2, (t) =>
        {
            Cam.fieldOfView = Mathf.SmoothStep(fov, origFov, t);
        }));
        fovPulse = false;
    }

    public void TapTriggerMiss()
    {
        if (fovIe != null)
        {
            StopCoroutine(fovIe);
        }
        float oldFov = Cam.fieldOfView;
        // Eases back from whatever FOV the interrupted tween had reached, and is stored so a
        // following tap can stop it.
        StartCoroutine(fovIe = CustUtils.TimerLoop(tapTriggerEffectDuration, (t) =>
        {
            Cam.fieldOfView = Mathf.SmoothStep(oldFov, origFov, t);
        }));
    }

    public void BoostEffects()
    {
        Shake(tapSectionShakeMagnitude, tapSectionEffectDuration);
        FovPulse(tapSectionFov, tapSectionEffectDuration);
        anim.SetTrigger("Boost");
        // The time-scale dip reuses pulseCurve through SetTimeScale, but over
        // tapSectionEffectDuration instead of the curve's own length.
        StartCoroutine(CustUtils.TimerLoop(tapSectionEffectDuration, SetTimeScale, ResetTimeScale));
    }

    public void JumpLaunchEffects()
    {
        anim.SetTrigger(jumpAnimNames.GetRandom());
    }

    public void JumpLandEffects()
    {
        Shake(jumpLandingShakeMagnitude, jumpLandingEffectDuration);
        DropCamera();
        anim.SetTrigger(landingAnimNames.GetRandom());
    }

    public void EnableLocalChallengeEffects(bool enable = true)
    {
        localChallengeEffects.SetActive(enable);
    }
}
