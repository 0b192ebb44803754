using UnityEngine;

/// <summary>
/// Routes a data field's string value to an Animator trigger of the same name.
/// </summary>
public class AnimationField : UiHookup<AnimationField.DataField, Animator, string>
{
    public enum DataField
    {
        Status,

        NewHighScore,
        EorScore,

        GestureTap,
        GestureHold,
        GestureRelease,
        RoundTime,
    }

    [SerializeField] public DataField type;
    Animator anim;


    /// <summary>
    /// Registers with the found Animator once; the null check stops double registration on repeated
    /// enables.
    /// </summary>
    void OnEnable()
    {
        if (!anim)
        {
            anim = GetComponent<Animator>();
            RegisterDisplayField(this, anim, type);
        }
    }

    /// <summary>
    /// Unregisters only when destroyed: a field hidden by HideField stays registered, so ShowField
    /// and UpdateField still reach it.
    /// </summary>
    void OnDestroy()
    {
        if (anim)
        {
            anim = null;
            UnRegisterDisplayField(this, type);
        }
    }

    public override void UpdateField(string s)
    {
        anim.SetTrigger(s);
    }

    public override void HideField()
    {
        gameObject.SetActive(false);
    }

    public override void ShowField()
    {
        gameObject.SetActive(true);
    }
}
