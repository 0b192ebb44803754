/*
 * Pause panel actions: resuming with a short cooldown flag, or resetting to the main menu.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class UI_Pause : MonoBehaviour
{
    public float pauseCooldown;

	public void UnPause()
	{
        PanelManager.Instance.Transition(PanelID.Pause, "Off");
		HtrGame.Paused = false;
        HtrGame.PauseCooldown = true;
        // The cooldown clear runs on HtrGame's object, since this panel is being turned off.
        HtrGame.Inst.StartCoroutine(CustUtils.Delay(pauseCooldown, () => { HtrGame.PauseCooldown = false; }));
	}

	public void MainMenu()
    {
		HtrGame.Paused = false;
		HtrGame.Inst.Reset();
	}
}
