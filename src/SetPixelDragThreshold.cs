/*
 * When enabled, sets the global drag threshold to 25 pixels times this Canvas's scale factor.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class SetPixelDragThreshold : MonoBehaviour
{
	private void OnEnable()
	{
		Canvas canvas = GetComponent<Canvas>();
		EventSystem.current.pixelDragThreshold = Mathf.RoundToInt(25 * canvas.scaleFactor);
	}
}
