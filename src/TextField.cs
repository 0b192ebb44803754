using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Routes a data field's string value to the Text on the same object.
/// </summary>
public class TextField : UiHookup<TextField.DataField, Text, string>
{
    public enum DataField
    {
        Status1,
        DebugInfo,
        LoadingText,
        TutorialText,

        FullScore,
        HighScore,
        Combo,
        ComboNew,
        CompletionBonus,
        Timer,
        TimeLimit,
        ExtraTIme,

        PlayerLevel,
        PrevPlayerLevel,
        XpTimer,
        BoostXPDuration,

        CarName,
        CarRarity,
        CarLevel,
        PrevCarLevel,
        PartName,
        Speed,
        Time,
        Flair,
        FreeCarAdsWatched,

        FppPrice,
        FppTimer,
        DoubleXpPrice,
        NoAdsPrice,
        // Looked up by name ("BoxProductPrice" + n) for each store box product.
        BoxProductPrice1,
        BoxProductPrice2,
        BoxProductPrice3,
        BoxProductPrice4,
        BoxProductPrice5,
        BoxProductPrice6,
    }

    [SerializeField] public DataField type;
    Text text;

    // Every field that has registered; the registry is static, so it outlives scene reloads.
    static readonly List<TextField> registered = new List<TextField>();

    /// <summary>
    /// Registers once, on the first enable, and stays registered while disabled so hidden screens
    /// keep current values.
    /// </summary>
    void OnEnable()
    {
        if (!text)
        {
            text = GetComponent<Text>();
            RegisterDisplayField(this, text, type);
            registered.Add(this);
        }
    }

    /// <summary>
    /// Called at scene start: drops the fields that were destroyed with the previous scene from
    /// the static registry, so updates only reach live texts, then pushes the saved level and high
    /// score, which the game otherwise sends only on change. Other stored values are kept.
    /// </summary>
    public static void InitValues()
    {
        for (int i = registered.Count - 1; i >= 0; i--)
        {
            TextField field = registered[i];
            if (field)
                continue;
            UnRegisterDisplayField(field, field.type);
            registered.RemoveAt(i);
        }
        // Assigning the level to itself pushes it and the previous level, as a level-up does.
        HtrGame.S_Level = HtrGame.S_Level;
        UpdateUiElement(DataField.HighScore, string.Format("{0:n0}", HtrGame.S_HighScore));
    }

    public override void UpdateField(string s)
    {
        if (text)
            text.text = s;
    }

    public override void HideField()
    {
        text.enabled = false;
    }

    public override void ShowField()
    {
        text.enabled = true;
    }
}
