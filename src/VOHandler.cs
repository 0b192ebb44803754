using UnityEngine;
using System.Collections;
using System;

public class VOHandler : MonoSingleton<VOHandler>
{
    public bool Playing { get; private set; }

    IEnumerator playCoroutine;
    IEnumerator cooldownCoroutine;

    public void TriggerVO(string eventName, float cooldownSeconds = 5, float? pctChanceIfNotForce = null, bool force = false)
    {
        // While a line plays, requests are dropped unless forced.
        if (Playing && !force)
            return;

        // The chance is a 0–1 probability and applies even when forced: 0.3 plays about 30% of the
        // time.
        if (pctChanceIfNotForce.HasValue)
        {
            //Roll chance to not play even if with 'force'
            if (pctChanceIfNotForce != null && UnityEngine.Random.Range(0f, 1f) > pctChanceIfNotForce)
                return;
        }

        //Interrupt previous, if any
        if (playCoroutine != null)
            StopCoroutine(playCoroutine);

        // PlayVO runs up to its first yield before Playing is set below, so it sees the previous
        // line's state.
        StartCoroutine(playCoroutine = PlayVO(eventName));

        //Handle Volatile
        Playing = true;

        // Playing clears after cooldownSeconds, regardless of clip length; an earlier line's
        // cooldown is stopped, so it cannot clear it early.
        if (cooldownCoroutine != null)
            StopCoroutine(cooldownCoroutine);
        StartCoroutine(cooldownCoroutine = CustUtils.Delay(cooldownSeconds, () =>
         {
             Playing = false;
         }));
    }

    IEnumerator PlayVO(string eventName)
    {
        if (Playing)
        {
            // When interrupting, VO is stopped and one frame passes before the new clip starts.
            AudioController.StopCategory("VO", 0f);
            yield return null;
        }

        AudioController.Play(eventName);
    }
}
