/*
 * Forwards an action id to Unity's experimental analytics first-interaction event.
 */
using UnityEngine;
using UnityEngine.Analytics.Experimental;

public class FirstInteractionLogger : MonoBehaviour
{
	public void LogFirstInteraction(string actionId)
	{
		AnalyticsEvent.FirstInteraction(actionId);
	}
}
