/*
 * Hides its object on enable when no Heyzap incentivized ad is available.
 */
using UnityEngine;

public class NoAdDisable : MonoBehaviour {

    void OnEnable()
    {
        if (!Heyzap.HZIncentivizedAd.IsAvailable())
            gameObject.SetActive(false);
    }
}
