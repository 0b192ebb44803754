/*
 * Shows or hides groups of GameObjects and Behaviours from one bool, acting as a display field
 * registered with UiHookup under its DataField type.
 */
using UnityEngine;

public class EnableSwitch : UiHookup<EnableSwitch.DataField, GameObject, bool>
{
    public enum DataField
    {
        FppButton,
        DoubleXp,
        NoAds,
        Social,
        SelectedIndicator,
        StoreButton,
        LocalChallenge,
        HighScore,
        RestorePurchasesButton,
    }

	public DataField type;
	public GameObject[] enabledStateObjects;
    public Behaviour[] enabledStateComponents;
    public GameObject[] disabledStateObjects;

    /// <summary>
    /// Lets registration happen only on the first OnEnable, so disabling and re-enabling the object
    /// does not register the field a second time.
    /// </summary>
    private bool registered = false;

    void OnEnable()
    {
        if (!registered)
        {
            RegisterDisplayField(this, null, type);
            registered = true;
        }
    }

    /// <summary>
    /// The enabled lists follow the flag and the disabled list gets its opposite: true activates
    /// enabledStateObjects, enables enabledStateComponents and deactivates disabledStateObjects.
    /// </summary>
    public void SetEnabled(bool enabled)
    {
        for (int i = 0; i < enabledStateObjects.Length; ++i)
        {
            enabledStateObjects[i].SetActive(enabled);
        }

        for (int i = 0; i < enabledStateComponents.Length; ++i)
        {
            enabledStateComponents[i].enabled = enabled;
        }

        for (int i = 0; i < disabledStateObjects.Length; ++i)
        {
            disabledStateObjects[i].SetActive(!enabled);
        }
    }

    public override void UpdateField(bool enabled)
    {
        SetEnabled(enabled);
    }

    /// <summary>
    /// Empty on purpose: this field's visible state comes only from the bool given to UpdateField,
    /// not from hide or show calls.
    /// </summary>
    public override void HideField()
    {
    }

    public override void ShowField()
    {
    }
}
