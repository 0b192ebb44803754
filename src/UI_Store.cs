/*
 * Keeps the store screen's purchase buttons in step with HtrStore's static purchase flags. On
 * enable it refreshes its own buttons and then asks HtrStore.Inst to refresh its buttons too.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_Store : MonoBehaviour
{

    public static UI_Store Inst { get; private set; }

    void Awake()
    {
        Inst = this;
    }

    public void OnEnable()
    {
        UpdateButtons();
        HtrStore.Inst.UpdateButtons();
    }

    public GameObject fppCountdownHierarchy;
    public Button fppButton;
    public Animator fppAnim;
    public Button doubleXPButton;
    public Animator doubleXp;
    public Button noAdsButton;
    public Animator noAdsAnim;

    public void UpdateButtons()
    {
        // Each bought flag makes its button non-interactable and sets its animator's "Purchased"
        // bool. The countdown objects are shown only while S_FppBought is false.
        fppCountdownHierarchy.SetActive(!HtrStore.S_FppBought);
        fppButton.interactable = !HtrStore.S_FppBought;
        fppAnim.SetBool("Purchased", HtrStore.S_FppBought);
        doubleXPButton.interactable = !HtrStore.S_ScoreMultiplierBought;
        doubleXp.SetBool("Purchased", HtrStore.S_ScoreMultiplierBought);
        noAdsButton.interactable = !HtrStore.S_NoAdsBought;
        noAdsAnim.SetBool("Purchased", HtrStore.S_NoAdsBought);
    }
}
