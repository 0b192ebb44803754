/*
 * Runs the continue-after-death screen: SetContinue shows a rewarded ad whose completion callback
 * flags isContinue, and the CountDown coroutine then swaps to a countdown display and unpauses the
 * game when it ends. OnEnable resets the screen to the continue prompt each time.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System;

public class UI_Continue : MonoBehaviour
{
    [HideInInspector]
    public bool isContinue = false;
    [HideInInspector]
    public bool readyToContinue;
    [HideInInspector]
    public bool watchingAd;

    private Action death;
    public float countDown = 3f;

    public GameObject continueContainer;
    public GameObject countDownContainer;
    public Text timeLeftText;
    public Text contdownText;

    private float time;

    public static UI_Continue Inst { get; private set; }

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        continueContainer.SetActive(true);
        countDownContainer.SetActive(false);
    }

    public void SetContinue()
    {
        AdHandler.Inst.ShowIncentivizedAd(AdWatched, "Continue");
    }

    private void AdWatched()
    {
        isContinue = true;
        watchingAd = false;
    }

    public void UpdateTimeLeft(float time)
    {
        if (timeLeftText == null)
            return;
        timeLeftText.text = "" + (int)time;
    }

    public void UpdateContdownTimeLeft(float time)
    {
        if (contdownText == null)
            return;
        contdownText.text = "" + (int)time;
    }

    public IEnumerator CountDown()
    {
        continueContainer.SetActive(false);
        countDownContainer.SetActive(true);

        // One is added so the display starts above countDown: with 3, it shows 4 for one frame,
        // then 3, 2, 1, and the loop ends once the value reaches 1, about 3 seconds later.
        float cntDwn = countDown + 1f;
        contdownText.text = "" + (int)cntDwn;

        while (cntDwn > 1f)
        {
            cntDwn -= Time.deltaTime;
            contdownText.text = "" + (int)cntDwn;
            yield return null;
        }

        HtrGame.Paused = false;
        PanelManager.Instance.DisableScreen(PanelID.Continue);
        yield return null;
    }
}
