/*
 * Drives the in-game HUD: score and drift ticker, combo counter, round timer, status popups and
 * the pre-round countdown. Score changes go through TapSuccess or the DriftStart, AddScore,
 * DriftEnd sequence. Each raises the static Score at once, then animates the FullScore text from
 * prevScore up to Score via TickUpScore, ending in TickUpScoreEnd, which checks the high score.
 * The timer is a pausable coroutine on HtrGame's object that calls SetTime with a fraction t of
 * the limit and ZeroTime at the end, firing one-shot warnings and ending the round. ResetScore
 * clears the warning flags and ticker and ResetTimer refills the bars, so both belong before a
 * round starts.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class UI_HUD : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently woken instance; other classes reach the HUD through it.
    /// </summary>
    public static UI_HUD Inst { get; private set; }

    /// <summary>
    /// Infinity until ResetTimer runs, so a check such as TimeLeft &lt;= 30 is false before any
    /// round has started.
    /// </summary>
    public static float TimeLeft { get; private set; }
    /// <summary>
    /// Grows by Time.deltaTime on each SetTime call rather than being derived from t, so it counts
    /// the time the timer actually ran; TriggerWin reports it to analytics.
    /// </summary>
    public static float TimeElapsed { get; private set; }

    public static int Score { get; set; }

    /// <summary>
    /// True once this round has beaten the stored high score; it limits the high-score popup to one
    /// per round, and ResetScore clears it.
    /// </summary>
    public static bool HiScore { get; private set; }

    public static bool InCountdown { get; private set; }

    public static bool won { get; private set; }

    public float totalCountdownTime = 7f;
    /// <summary>
    /// Seconds between the Ready and GO popups. Each popup's cooldown is this value minus 0.01, so
    /// the cooldown has run out before the next popup is due.
    /// </summary>
    [SerializeField] private float introCountInverval = 1;
    /// <summary>
    /// How many seconds before the player reaches the first trigger the Ready popup appears.
    /// </summary>
    [SerializeField] private float countDownTurnBuffer = 0.5f;

    public Animator fullScoreAnim;
    public Animator highScoreAnim;

    public Text tickerScoreText;
    public Animator tickerScoreAnim;
    [SerializeField] private RectTransform scoreTicker;
    [SerializeField] private Vector3 scoreTickerOffset;
    [SerializeField] private Animator comboAnim;

    [SerializeField] private GameObject completionBonus;
    [SerializeField] private ParticleSystem pfxFireworks;
    [SerializeField] private float completionBonusTickUpTime = 0.5f;
    [SerializeField] private float completionBonusDelay = 1f;
    public float fullScoreTickUpTime;
    public AnimationCurve fullScoreTickUpCurve;
    public float tickerHideDelay;

    [SerializeField] private Slider timerFill;
    [SerializeField] private Slider timerBonusFill;
    public GameObject timerEndPfx;
    public GameObject timerBonusEndPfx;
    [SerializeField] private Animator hudTimerBarAnim;

    /// <summary>
    /// Non-null while a round timer is running. StopTimer nulls it, and CheckTimerStart relies on
    /// that to avoid starting a second timer.
    /// </summary>
    private IEnumerator timerIe;
    private IEnumerator status1Ie, status2Ie;
    /// <summary>
    /// The current score tick-up. It may run on this object or on HtrGame's, so it is stopped on
    /// both before a new one starts.
    /// </summary>
    private IEnumerator scoreTickIe;
    private IEnumerator tickerDisappearIe;
    /// <summary>
    /// Float, so fractional drift amounts add up before being truncated into Score.
    /// </summary>
    private float driftScore = 0f;
    /// <summary>
    /// Start value of the tick-up lerp; it holds the score from before the latest addition.
    /// </summary>
    private int prevScore;

    [SerializeField] private AnimationCurve comboShakeCurve;
    /// <summary>
    /// The combo length that maps to curve input 1. For example, with 20 here a combo of 10
    /// evaluates comboShakeCurve at 0.5.
    /// </summary>
    [SerializeField] private int maxShakeCombo;

    /// <summary>
    /// One-shot flags for the timer warnings in SetTime. ResetScore clears them; ResetTimer does
    /// not.
    /// </summary>
    private bool tenSecWarning = false;
    private bool thirtySecWarning = false;
    private bool fiveSecWarning = false;
    private bool fourSecWarning = false;
    private bool threeSecWarning = false;
    private bool twoSecWarning = false;
    private bool oneSecWarning = false;

    private CanvasScaler canvasScaler;
    private Vector2 uiMultiplier;
    private Vector2 scoreTickerPos;
    /// <summary>
    /// Wall-clock time, not game time, so a popup cooldown keeps running while the game is paused.
    /// </summary>
    private System.DateTime nextPopupAllowed;

    public enum PopupType { Normal, Big, Good, Bad, Combo, ComboBroken, Highscore };

    /// <summary>
    /// Set in the inspector and copied into comboPopups in Awake, keyed by combo length.
    /// </summary>
    [SerializeField] private ComboPopupText[] popupTexts;
    private Dictionary<int, string> comboPopups;

	[System.Serializable]
	public struct ComboPopupText
	{
		public int comboLevel;
		public string popupText;
	}

    void Awake()
    {
		Inst = this;
		TimeLeft = Mathf.Infinity;

        // Dictionary.Add throws on a duplicate key, so two entries with the same comboLevel stop
        // Awake at that point.
        comboPopups = new Dictionary<int, string>();
		for(int i = 0; i < popupTexts.Length; i++)
		{
			comboPopups.Add(popupTexts[i].comboLevel, popupTexts[i].popupText);
		}
    }

    public void ResetScore()
    {
        driftScore = 0;
        Score = 0;
        HiScore = false;
        // The timer warnings are re-armed here, so a new round fires them all again.
        tenSecWarning = thirtySecWarning = fiveSecWarning = fourSecWarning = threeSecWarning = twoSecWarning = oneSecWarning = false;
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, "0");
        // The "n0" format adds thousands separators, matching the tick-up display.
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.HighScore, string.Format("{0:n0}", HtrGame.S_HighScore));
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Combo, "");

        won = false;

        //Spawn ticker offscreen
        scoreTicker.anchorMax = scoreTicker.anchorMin = new Vector2(0.5f, 0.5f);
		// Centres the anchors, then offsets the ticker 350 units below centre, out of view until
		// its popup animation plays.
		scoreTicker.anchoredPosition = new Vector2(0f, -350f); 
    }

    public void TapSuccess(float addedScore)
    {
        // A tap on an inactive HUD is ignored and adds no score.
        if(!gameObject.activeSelf)
            return;
        
        // Stops the running tick-up before prevScore is overwritten, so two coroutines never fight
        // over the FullScore text. A drift's runs on this object, a tap's on HtrGame's.
        if(scoreTickIe != null)
        {
            StopCoroutine(scoreTickIe);
            HtrGame.Inst.StopCoroutine(scoreTickIe);
        }
		tickerScoreAnim.Play("Popup", 0, 0f);
        // The cast truncates: a tap worth 12.9 shows +12 and adds 12, so the fraction is lost.
        tickerScoreText.text = "+"+(int)addedScore;
        // The ticker's hide is scheduled on this object, so disabling the HUD cancels it.
        StartCoroutine(CustUtils.Delay(0.3f, () =>
        {
		    tickerScoreAnim.Play("Hide", 0, 0f);
        }));
		
		prevScore = Score;
		Score += (int)addedScore;
		// This raw value shows only briefly; the first tick-up step rewrites the text starting
		// from prevScore.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, Score.ToString());
		// Runs on HtrGame's object, not this one, so it keeps going if the HUD is disabled.
		// DriftEnd and the next tap stop it there.
		HtrGame.Inst.StartCoroutine(scoreTickIe = CustUtils.TimerLoop(fullScoreTickUpTime, TickUpScore, TickUpScoreEnd, false));
    }

    /// <summary>
    /// Clears the drift accumulator and cancels any pending hide from the last drift, so the ticker
    /// does not vanish mid-drift.
    /// </summary>
    public void DriftStart(bool jump = false)
    {
        driftScore = 0;
        tickerScoreAnim.Play(jump ? "Popup_Jump" : "Popup", 0, 0f);
        AudioController.Play("Score_Tick_Loop");
        if(tickerDisappearIe != null)
            StopCoroutine(tickerDisappearIe);
    }

    public void AddScore(float amount)
    {
        driftScore += amount;
        // The ticker shows the running drift total truncated to whole points.
        tickerScoreText.text = "+" + (int)driftScore;
    }

    public void DriftEnd(bool jump = false)
    {        
        // An empty drift (zero or negative score) adds nothing, and the ticker stays up; its tick
        // loop stops all the same.
        if(driftScore <= 0 || !gameObject.activeSelf)
        {
            AudioController.Stop("Score_Tick_Loop");
            return;
        }
        
        if(scoreTickIe != null)
        {
            StopCoroutine(scoreTickIe);
            HtrGame.Inst.StopCoroutine(scoreTickIe);
        }
        prevScore = Score;

        AudioController.Stop("Score_Tick_Loop");

        // The drift is truncated once, on its total: a drift of 40.7 adds 40.
        Score += (int)driftScore;
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, Score.ToString());
        fullScoreAnim.Play("Add", 0, 0f);
        AudioController.Play("Score_Tick_Final_Loop");
        // Unlike a tap's, this tick-up runs on the HUD itself.
        StartCoroutine(scoreTickIe = CustUtils.TimerLoop(fullScoreTickUpTime, TickUpScore, TickUpScoreEnd, false));
        // DriftStart cancels this hide if a new drift begins within tickerHideDelay.
        StartCoroutine(tickerDisappearIe = CustUtils.Delay(tickerHideDelay, () => { HideTicker(jump); }));
        driftScore = 0;

        HtrEnvironment.Inst.CheckTransition(false);
    }
    
    /// <summary>
    /// Called by TimerLoop with progress t. The curve reshapes t before the lerp; for example,
    /// prevScore 1000, Score 1500 and a curve value of 0.5 show "1,250".
    /// </summary>
    void TickUpScore(float t)
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, string.Format("{0:n0}", (int)Mathf.Lerp(prevScore, Score, fullScoreTickUpCurve.Evaluate(t))));
    }

    /// <summary>
    /// Writes the exact final Score, since the curve may not end at 1. The high-score check runs
    /// only here, so a tick-up stopped early by a new score defers the check to the next tick-up
    /// that finishes.
    /// </summary>
    void TickUpScoreEnd()
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, string.Format("{0:n0}", Score));
        AudioController.Stop("Score_Tick_Final_Loop");
        CheckHiScore();
    }

    public void HideTickers()
    {
        HideTicker(tickerScoreText);
    }

    /// <summary>
    /// Plays the plain Hide state on the single ticker, whatever Text is passed.
    /// </summary>
    public void HideTicker(Text ticker)
    {
		tickerScoreAnim.Play("Hide", 0, 0f);
    }

    public void HideTicker(bool jump)
    {
		tickerScoreAnim.Play(jump ? "Hide_Jump" : "Hide", 0, 0f);
    }

    /// <summary>
    /// Single-player only. The stored high score updates on every gain past it, but the forced
    /// popup and voice line play once per round through HiScore.
    /// </summary>
    void CheckHiScore()
    {
        if(!HtrGame.InMultiplayer && Score > HtrGame.S_HighScore)
        {
            HtrGame.S_HighScore = Score;

			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.HighScore, string.Format("{0:n0}", HtrGame.S_HighScore));
            highScoreAnim.Play("Add", 0, 0f);
            if(!HiScore)
            {
                Popup("NEW HIGH SCORE!", PopupType.Highscore, 1.5f, true);
                VOHandler.Inst.TriggerVO("VO_NewhighScore", 0f, 1f, true);
            }
            HiScore = true;
        }
    }

    /// <summary>
    /// Shows the inventory score multiplier in the Combo field; RefreshMainCombo later writes the
    /// combo length to the same field.
    /// </summary>
    public void InitCombo()
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Combo, HtrInventory.ScoreMultiplier.ToString());
    }

    public void UpdateCombo(bool _adding)
    {
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.ComboNew, HtrGame.ComboLength.ToString());

        // The shake intensity grows with combo length through the curve.
        comboAnim.SetFloat("Shake", comboShakeCurve.Evaluate((float)HtrGame.ComboLength / (float)maxShakeCombo));

        if (_adding)
		{
			comboAnim.Play("Add", 0 ,0f);
		}
        else
		{			
			comboAnim.Play("Break", 0, 0f);
			VOHandler.Inst.TriggerVO("VO_ComboLost", 5f);
            // A 1-second cooldown, so popups that are not forced and not Bad are held back just
            // after a combo is lost.
            Popup("COMBO LOST!", PopupType.ComboBroken, 1);
            AudioController.Play("ComboLost");
		}
    }

    public void RefreshMainCombo()
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Combo, HtrGame.ComboLength.ToString());
    }

    public void ResetTimer()
    {
		StopTimer();
        // The main bar starts short by the bonus share. For example, a 60-second limit with 10
        // extra seconds gives 50/60 ≈ 0.833, and the bonus bar sits on top, full.
        timerFill.value = (HtrGame.TimeLimit - UI_DoubleXP.ExtraTime) / HtrGame.TimeLimit;
        timerBonusFill.gameObject.SetActive(UI_DoubleXP.ExtraTime != 0);
        timerBonusFill.value = 1f;
        TimeLeft = HtrGame.TimeLimit;
        TimeElapsed = 0;
    }

    public void CheckTimerStart()
    {
        if(timerIe == null)
            StartTimer();
    }

    /// <summary>
    /// Resets first, then runs the timer on HtrGame's object so it survives the HUD being disabled.
    /// With the trailer active the run lasts trailerTime, though SetTime still scales by TimeLimit.
    /// </summary>
    public void StartTimer()
    {
        ResetTimer();
        HtrGame.Inst.StartCoroutine(timerIe = CustUtils.PausableTimerLoop(HtrTrailer.Active ? HtrTrailer.Inst.trailerTime : HtrGame.TimeLimit, SetTime, ZeroTime, () => HtrGame.Paused, null, true));
    }

    /// <summary>
    /// While TimeLeft is above TimeLimit minus ExtraTime, the bonus bar drains; after that, the
    /// main bar does. For example, with limit 60 and extra 10: t 0.917 gives 55 seconds, bonus
    /// phase. At t 0.833 the main bar takes over at the same 0.833 value it was given in
    /// ResetTimer.
    /// </summary>
    public void SetTime(float t)
    {
        TimeLeft = HtrGame.TimeLimit * t;
        TimeElapsed += Time.deltaTime;
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Timer, TimeLeft.ToString("00.00"));
        bool bonus = TimeLeft > HtrGame.TimeLimit - UI_DoubleXP.ExtraTime;
        timerBonusEndPfx.SetActive(bonus);
        timerEndPfx.SetActive(!bonus);
        if(bonus)
        {
            if(!timerBonusFill.gameObject.activeSelf)
                timerBonusFill.gameObject.SetActive(true);
            timerBonusFill.value = t;
        }
        else
        {
            if(timerBonusFill.gameObject.activeSelf)
                timerBonusFill.gameObject.SetActive(false);
            timerFill.value = t;
        }

        // Each threshold fires once. If one call crosses several, all of them set their flag and
        // voice line, but the first popup's 1-second cooldown blocks the rest. For example, a jump
        // from 11 to 4.5 shows only "10s REMAIN!".
        if(TimeLeft <= 30 && thirtySecWarning == false)
        {
            Popup("30s REMAIN!", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_Warning_30", 0, 1, true);
            thirtySecWarning = true;
        }

        if(TimeLeft <= 10 && tenSecWarning == false)
        {
            Popup("10s REMAIN!", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_Warning_10", 0, 1, true);
            tenSecWarning = true;
			hudTimerBarAnim.Play("Flashing", 0, 0f);
        }

        if(TimeLeft <= 5 && fiveSecWarning == false)
        {
            Popup("5", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_5", 0, 1, true);
            fiveSecWarning = true;
        }

        if(TimeLeft <= 4 && fourSecWarning == false)
        {
            Popup("4", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_4", 0, 1, true);
            fourSecWarning = true;
        }

        if(TimeLeft <= 3 && threeSecWarning == false)
        {
            Popup("3", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_3", 0, 1, true);
            threeSecWarning = true;
        }

        if(TimeLeft <= 2 && twoSecWarning == false)
        {
            Popup("2", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_2", 0, 1, true);
            twoSecWarning = true;
        }

        if(TimeLeft <= 1 && oneSecWarning == false)
        {
            Popup("1", PopupType.Normal, 1);
            VOHandler.Inst.TriggerVO("VO_1", 0, 1, true);
            oneSecWarning = true;
        }
    }

    /// <summary>
    /// The popup comes before SetTime(0), so its cooldown blocks any warning popups that SetTime(0)
    /// would still fire.
    /// </summary>
    public void ZeroTime()
    {
        TimeElapsed += Time.deltaTime;
        Popup("Stage Complete!", PopupType.Normal, 1);
        VOHandler.Inst.TriggerVO("VO_StageComplete", 0, 1, true);
        AudioController.Play("UI_CrowdCheer");
        HtrGame.Inst.Eor(true);
        SetTime(0);
        timerFill.value = 0;
    }

    /// <summary>
    /// Stopped on HtrGame because StartTimer started it there. Nulling the field lets
    /// CheckTimerStart start a fresh timer.
    /// </summary>
    public void StopTimer()
    {
        if(timerIe != null)
            HtrGame.Inst.StopCoroutine(timerIe);
        timerIe = null;
    }

    public void AddToCombo()
    {
        HtrGame.ComboLength++;
        HtrGame.MaxCombo = Mathf.Max(HtrGame.ComboLength, HtrGame.MaxCombo);
		if(comboPopups.ContainsKey(HtrGame.ComboLength))
		{
			Popup(comboPopups[HtrGame.ComboLength], PopupType.Combo, 2);
			// The voice clip name comes from the popup text with '!' trimmed from both ends; for
			// example, "X!" becomes "VO_X".
			VOHandler.Inst.TriggerVO("VO_" + comboPopups[HtrGame.ComboLength].Trim('!'), 0, 1, true);
		}
		else
		{
			// Combo levels with no entry show PERFECT with no cooldown; only a combo of 2 adds the
			// voice line.
			Popup("PERFECT!", PopupType.Good);
			if(HtrGame.ComboLength == 2)
				VOHandler.Inst.TriggerVO("VO_Perfect", 0, 1, true);
		}
    }

    public void Popup(string text, PopupType type, float coolDown = 0, bool force = false)
    {
        // A forced popup or a Bad popup skips the cooldown. Any popup that passes still sets a new
        // cooldown below.
        if(!force && System.DateTime.Now < nextPopupAllowed && type != PopupType.Bad)
            return;

		// The text is looked up in the "Popup" localisation table before display.
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.Status1, Localisation.Inst.GetLocalisedString(text, "Popup"));
        switch (type)
        {
            case PopupType.Normal:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp");
                break;
            case PopupType.Big:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_Counter");
                break;
            case PopupType.Good:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_Good");
                break;
            case PopupType.Bad:
                // At end of round a Bad popup returns after Status1 is already set, but before its
                // animation plays and before the cooldown is renewed.
                if(HtrGame.CurrentState == HtrGame.State.Eor)
                    return;
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_Bad");
                break;
            case PopupType.Combo:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_Combo");
                break;
            case PopupType.ComboBroken:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_ComboBroken");
                break;
            case PopupType.Highscore:
			    UiHookup<AnimationField.DataField, Animator, string>.UpdateUiElement(AnimationField.DataField.Status, "PopUp_Highscore");
                break;
        }

		// A cooldown of 0 lets the next popup through immediately.
		nextPopupAllowed = System.DateTime.Now.AddSeconds(coolDown);
    }

    /// <summary>
    /// Fireworks start now and the completion bonus panel appears after completionBonusDelay. The
    /// round's stats go to Unity Analytics as a LevelComplete event, with the score key depending
    /// on whether the game is multiplayer.
    /// </summary>
    internal void TriggerWin()
    {
        UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.CompletionBonus, "20");
        pfxFireworks.Play();
        StartCoroutine(CustUtils.Delay(completionBonusDelay, () => { completionBonus.SetActive(true); }));
        AudioController.Play("UI_RoundComplete");
        won = true;

        string levelName = "track";
        var parms = new Dictionary<string, object>();
        parms.Add("playerLevel", HtrGame.S_Level);
        parms.Add("distance", HtrPlayer.TotalTrackProgress);
        parms.Add("timePlayed", TimeElapsed);
        parms.Add(HtrGame.InMultiplayer ? "score" : "score_single", Score);
        parms.Add("totalSpeed", HtrGame.Player.MaxSpeed);
        parms.Add("speedMult", HtrInventory.SpeedMultiplier);
        parms.Add("triggerSize", HtrInventory.ExtraTime);
        parms.Add("scoreMult", HtrInventory.ScoreMultiplier);
        UnityEngine.Analytics.AnalyticsEvent.LevelComplete(levelName, parms);
    }

    /// <summary>
    /// The local prevScore shadows the field, so this tick-up is independent of the drift one. It
    /// is linear, with no curve and no separators. The cast truncates: 1234 × 1.5 gives 1851.
    /// </summary>
    public void MultScore()
    {
        int prevScore = Score;
        Score = (int)(Score * HtrGame.Inst.completionScoreMultiplier);
        StartCoroutine(CustUtils.TimerLoop(completionBonusTickUpTime, (float t) => { 
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.FullScore, ((int)Mathf.Lerp(prevScore, Score, t)).ToString()); }, false));
        fullScoreAnim.Play("ANM_ScoreTracker_Mult", 0, 0);
        // The high score is checked at once here, not when the tick-up ends.
        CheckHiScore();
    }

    public void TriggerEor()
    {
        completionBonus.SetActive(false);
        UI_EOR.Inst.BeginEOR();
    }

    /// <summary>
    /// Coroutine. It offers the double-XP screen when there is no extra time, the game is
    /// single-player, onboarding is done and an ad is available (or in the editor). It then waits
    /// until the player nears the first trigger and shows Ready, then GO. InCountdown is true
    /// throughout.
    /// </summary>
    public IEnumerator CountDown()
    {
        if (UI_DoubleXP.ExtraTime == 0 && !HtrGame.InMultiplayer && HtrNuf.S_NufCompleted)
        {
            if (Heyzap.HZIncentivizedAd.IsAvailable() || Application.isEditor)
            {
                UI_DoubleXP.Inst.ToggleButtonHierarchy(HtrGame.InMultiplayer);
                PanelManager.Instance.EnableScreen(PanelID.HUD);
                PanelManager.Instance.EnableScreen(PanelID.DoubleXP);
            }
        }

        InCountdown = true;
        float distToTurn = HtrLevel.Inst.DistanceToFirstTrigger(HtrGame.Player.transform.position);
        float timeToTurn = distToTurn / HtrPlayer.Speed;
        // For example, 50 units at speed 10 gives 5 s; minus a 0.5 buffer, Ready shows at 4.5 s.
        // The wait is pause-aware and runs on HtrGame.
        yield return HtrGame.Inst.StartCoroutine(CustUtils.Delay(timeToTurn - countDownTurnBuffer, null, () => HtrGame.Paused));
        Popup("Ready", PopupType.Big, introCountInverval - 0.01f);
        VOHandler.Inst.TriggerVO("VO_Ready");
        AudioController.Play("UI_CountdownBeep");

        yield return HtrGame.Inst.StartCoroutine(CustUtils.Delay(introCountInverval, null, () => HtrGame.Paused));
        Popup("GO!", PopupType.Big, introCountInverval - 0.01f);
        VOHandler.Inst.TriggerVO("VO_Go");
        AudioController.Play("UI_CountdownGo");

        // The condition is checked again, so if ExtraTime became non-zero during the countdown the
        // HUD is transitioned on instead of the double-XP screen being closed.
        if (UI_DoubleXP.ExtraTime == 0 && !HtrGame.InMultiplayer && HtrNuf.S_NufCompleted)
        {
            PanelManager.Instance.DisableScreen(PanelID.DoubleXP);
        }
        else
            PanelManager.Instance.Transition(PanelID.HUD, "On");
        PanelManager.Instance.Transition(PanelID.HUD, "Timer_To_OnIdle");

        InCountdown = false;
    }
}
