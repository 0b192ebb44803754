/*
 * Runs the first-time tutorial: drift and tap prompts that pause the game, show a gesture panel
 * and wait for the matching input. Counters track progress through the prompt arrays and Restart
 * clears them, while completion is stored in PlayerPrefs through S_NufCompleted. HtrLevel also
 * reads that flag and stops laying tutorial pieces once it is set. Panels are switched by matching
 * their array position to the Type and GestureType values.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

public class HtrNuf : MonoBehaviour
{
    public static HtrNuf Inst { get; private set; }
    public static bool Continue { get; set; }



    /// <summary>
    /// PlayerPrefs returns 0 for a missing key, so this reads false until the tutorial is finished.
    /// </summary>
    public static bool S_NufCompleted
    {
        get { return PlayerPrefs.GetInt("S_NufCompleted") == 1; }
        set { PlayerPrefs.SetInt("S_NufCompleted", value ? 1 : 0); }
    }

    /// <summary>
    /// Stored under the key S_MpNufCompleted.
    /// </summary>
    public static bool S_MpOnBoardCompleted
    {
        get { return PlayerPrefs.GetInt("S_MpNufCompleted") == 1; }
        set { PlayerPrefs.SetInt("S_MpNufCompleted", value ? 1 : 0); }
    }

    [SerializeField] private Animator panelAnim;
    [SerializeField] private string[] tutorialDriftPrompts;
    [SerializeField] private string[] tutorialTapPrompts;
    [SerializeField] private string[] tutorialFinalPrompts;
    [SerializeField] private float finishPromptDelay;
    [SerializeField] private GameObject[] nufPanels;
    [SerializeField] private GameObject[] nufGesturePanels;
    [SerializeField] private RectTransform holdGestureTrans;
    [SerializeField] private float holdGestureMaxScale = 2;
    /// <summary>
    /// One length per drift, compared with track progress while the hold gesture shrinks.
    /// </summary>
    [SerializeField] private float[] driftLengths;
    [SerializeField] private float inputDelay;

    private int curDriftPrompt;
    private int curDrift;
    private int curTapPrompt, curFinalPrompt;
    private bool inDrift;

    /// <summary>
    /// Order matches nufPanels, because SetNufType activates the panel at the enum's index.
    /// </summary>
    public enum Type
    {
        InGame,
        Eor,
        Garage
    }

    public enum GestureType
    {
        Tap,
        Hold,
        Release
    }

    private void Awake()
    {
        Inst = this;
    }

    /// <summary>
    /// Clears the prompt and drift counters only; stored completion is left unchanged.
    /// </summary>
    public void Restart()
    {
        curDriftPrompt = curTapPrompt = curFinalPrompt = curDrift = 0;
    }

    public void SetHoldGestureProgress(float _t)
    {
        // _t of 0 gives the maximum scale and 1 gives normal scale; Lerp clamps values outside
        // that range.
        holdGestureTrans.localScale = Vector3.one * Mathf.Lerp(holdGestureMaxScale, 1, _t);
    }

    public void CheckNufDriftStart()
    {
		if (HtrDebug.Inst.disableFtue)
			return;
        
        if (!S_NufCompleted && curDriftPrompt < tutorialDriftPrompts.Length)
        {
            // The coroutine runs on HtrGame, so stopping coroutines on this component does not end
            // it.
            HtrGame.Inst.StartCoroutine(DriftCr());
        }
    }

    public void CheckNufDriftEnd()
    {
		if (HtrDebug.Inst.disableFtue)
			return;
        
        inDrift = false;
    }

    /// <summary>
    /// Each drift uses three consecutive prompts (before the hold, during the drift, before the
    /// release), so the prompt array needs three entries per drift.
    /// </summary>
    private IEnumerator DriftCr()
    {
        float driftStart = HtrPlayer.CurrentTrackProgress;
        inDrift = true;
        HtrGame.Paused = true;
        holdGestureTrans.localScale = holdGestureMaxScale * Vector3.one;
        PanelManager.Instance.Transition(PanelID.FTUE, "On");
        SetNufGestureType(GestureType.Hold);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, tutorialDriftPrompts[curDriftPrompt++]);
        UiHookup<AnimationField.DataField, Animator, string>.ShowUiElement(AnimationField.DataField.GestureHold);
        // Stays paused until HtrControls.DriftUp turns false.
        while (HtrControls.DriftUp)
            yield return null;
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, tutorialDriftPrompts[curDriftPrompt]);
        while (inDrift)
        {
            // During the drift the game is paused whenever DriftUp is true.
            HtrGame.Paused = HtrControls.DriftUp;
            // Example: a maximum scale of 2 and a drift length of 10, with 5 units covered, gives
            // scale 1.5.
            holdGestureTrans.localScale = Mathf.Lerp(holdGestureMaxScale, 1,
                (HtrPlayer.CurrentTrackProgress - driftStart)/driftLengths[curDrift])*Vector3.one;
            yield return null;
        }

        HtrGame.Paused = true;
        holdGestureTrans.localScale = Vector3.one;
        SetNufGestureType(GestureType.Release);
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, tutorialDriftPrompts[++curDriftPrompt]);
        UiHookup<AnimationField.DataField, Animator, string>.ShowUiElement(AnimationField.DataField.GestureHold);
        // Waits for DriftUp to turn true before moving to the next drift and unpausing.
        while (!HtrControls.DriftUp)
            yield return null;

        curDriftPrompt++;
        curDrift++;
        HtrGame.Paused = false;
        panelAnim.SetTrigger("HideText");
        PanelManager.Instance.Transition(PanelID.FTUE, "Off");
    }

    public void CheckNufTap()
    {
		if (HtrDebug.Inst.disableFtue)
			return;
        
        if (!S_NufCompleted && curTapPrompt < tutorialTapPrompts.Length)
        {
            HtrGame.Paused = true;
            PanelManager.Instance.Transition(PanelID.FTUE, "On");
            SetNufGestureType(GestureType.Tap);
            UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.TutorialText, tutorialTapPrompts[curTapPrompt++]);
            UiHookup<AnimationField.DataField, Animator, string>.ShowUiElement(AnimationField.DataField.GestureTap);
            // Input is ignored for inputDelay seconds; after that the game resumes as soon as
            // DriftUp is false.
            StartCoroutine(CustUtils.Delay(inputDelay, () =>
            {
                StartCoroutine(CustUtils.WaitForCondition(() => !HtrControls.DriftUp, () =>
                {
                    HtrGame.Paused = false;
                    PanelManager.Instance.Transition(PanelID.FTUE, "Off");
                    UiHookup<AnimationField.DataField, Animator, string>.HideUiElement(AnimationField.DataField.GestureTap);
                    // Using up the last tap prompt marks the whole tutorial done.
                    if (curTapPrompt == tutorialTapPrompts.Length)
                        S_NufCompleted = true;
                }, float.PositiveInfinity));
            }));
        }
    }

    public void SetNufType(HtrNuf.Type type)
    {
        for (int i = 0; i < nufPanels.Length; i++)
        {
            nufPanels[i].SetActive((int) type == i);
        }
    }

    public void SetNufGestureType(GestureType type)
    {
        for (int i = 0; i < nufGesturePanels.Length; i++)
        {
            nufGesturePanels[i].SetActive((int) type == i);
        }
    }

    /// <summary>
    /// Moves the panel's first child to pos in X and Y and keeps its Z.
    /// </summary>
    public void SetGarageNufPos(Vector2 pos, int panelIndex = (int)Type.Garage)
    {
        nufPanels[panelIndex].transform.GetChild(0).transform.position =
            CustUtils.SetY(CustUtils.SetX(nufPanels[panelIndex].transform.GetChild(0).transform.position, pos.x), pos.y);
    }

}
