/*
 * Settings panel: toggles mute and cycles language, refreshing the mute and unmute labels after
 * each.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_Settings : MonoBehaviour
{
    [SerializeField]
    private GameObject muteTextGameObject;

    [SerializeField]
    private GameObject unmuteTextGameObject;

    [SerializeField]
    private GameObject restoreGameObject;

    void OnEnable()
    {
        RefreshMuteText();
        restoreGameObject.SetActive(false);
    }

    public void RefreshMuteText()
    {
        // Exactly one label is shown: muteText while muted, unmuteText otherwise.
        muteTextGameObject.SetActive(HtrGame.S_Mute);
        unmuteTextGameObject.SetActive(!HtrGame.S_Mute);
    }

    public void CycleLanguage()
    {
        Localisation.Inst.CycleLanguage();
        // The labels are refreshed after a language change too, so they follow the new language.
        RefreshMuteText();
    }

    public void CycleBackLanguage()
    {
        Localisation.Inst.CycleBackLanguage();
        RefreshMuteText();
    }

    public void ToggleMute()
    {
        HtrGame.Inst.ToggleMute();
        RefreshMuteText();
    }
}
