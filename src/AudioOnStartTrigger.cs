/*
 * Plays menu music unless menu or game music is already playing, then runs the trailer-mode start
 * check.
 */
using UnityEngine;

public class AudioOnStartTrigger : MonoBehaviour 
{
	void Start () 
	{
        if(!AudioController.IsPlaying("Music_Menu") && !AudioController.IsPlaying("Music_Game"))
        {
            AudioController.Play("Music_Menu");
        }

        //Start of game trailer mode check
        HtrTrailer.Inst.CheckTrailerModeStart();
	}
}
