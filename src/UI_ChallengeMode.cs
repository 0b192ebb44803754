/*
 * Drives the challenge-mode menu: each configured challenge car shows a completed, playable or
 * locked state based on the inventory's unlock flags, and a button starts a game in the chosen
 * challenge level. Awake publishes the instance through Inst, and the navigation methods switch
 * between the main menu and challenge panels.
 */
using UnityEngine;
using UnityEngine.UI;

public class UI_ChallengeMode : MonoBehaviour
{
    public ChallengeCars[] freeCars;

    private int currentButtonIndex;


    /// <summary>
    /// Persisted counter of watched ads, read and written straight through PlayerPrefs, with 0 when
    /// unset; nothing in this class changes it.
    /// </summary>
    public static int S_AdsWatched
    {
        get { return PlayerPrefs.GetInt("S_AdsWatched", 0); }
        set { PlayerPrefs.SetInt("S_AdsWatched", value); }
    }

    public static UI_ChallengeMode Inst { get; private set; }

    void Awake()
    {
        Inst = this;
    }

    void OnEnable()
    {
        // Runs each time the panel is shown: owning the challenge car wins over owning the
        // required car, and owning the required car only makes the challenge playable.
        for (int i = 0; i < freeCars.Length; i++)
        {
            if (HtrInventory.CarLookup[freeCars[i].carCode].S_Unlocked == true)
            {
                freeCars[i].completedState.SetActive(true);
                freeCars[i].unlockedState.SetActive(true);
                freeCars[i].lockedState.SetActive(false);
            }
            else if (HtrInventory.CarLookup[freeCars[i].carRequired].S_Unlocked == true)
            {
                freeCars[i].completedState.SetActive(false);
                freeCars[i].unlockedState.SetActive(true);
                freeCars[i].lockedState.SetActive(false);
            }
            else
            {
                freeCars[i].completedState.SetActive(false);
                freeCars[i].unlockedState.SetActive(false);
                freeCars[i].lockedState.SetActive(true);
            }
        }
    }

    public void TrasitionToChallengeMode()
    {
        PanelManager.Instance.SwitchToScreen(PanelID.MainMenu, PanelID.Challenges);
    }

    public void ButtonPressed(int level)
    {

        HtrGame.Inst.SetChallengeMode(level);
        HtrGame.Inst.TransitionToGame(true);
    }

    public void TrasitionToMenu()
    {
        PanelManager.Instance.SwitchToScreen(PanelID.Challenges, PanelID.MainMenu);
    }

    /// <summary>
    /// Per-challenge configuration set in the Inspector; the three GameObjects are the state
    /// visuals toggled in OnEnable.
    /// </summary>
    [System.Serializable]
    public struct ChallengeCars
    {
        public string carCode;
        public string carRequired;
        public float timeLimitOverride;
        public int targetScore;
        public Sprite unlockImage;
        public GameObject unlockedState;
        public GameObject completedState;
        public GameObject lockedState;
    }
}
