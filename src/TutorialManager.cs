using UnityEngine;

/// <summary>
/// Progress of the first-time tutorial, kept in PlayerPrefs: the steps passed so far and whether
/// it is done. The individual tutorial screens keep their own flags.
/// </summary>
public static class TutorialManager
{
    const string StepKey = "S_TutorialStep";
    const string CompletedKey = "S_TutorialCompleted";

    /// <summary>
    /// True until the tutorial has been completed.
    /// </summary>
    public static bool ShowTutorial()
    {
        return PlayerPrefs.GetInt(CompletedKey, 0) == 0;
    }

    public static void AdvanceTutorial()
    {
        PlayerPrefs.SetInt(StepKey, PlayerPrefs.GetInt(StepKey, 0) + 1);
    }

    public static void CompleteTutorial()
    {
        PlayerPrefs.SetInt(CompletedKey, 1);
    }
}
