using UnityEngine;

/// <summary>
/// Forwards this renderer's visibility callbacks to another object, which need not handle them.
/// </summary>
public class EventRelay : MonoBehaviour
{
	public GameObject target;

	private void OnBecameVisible()
	{
		// The Unity bool conversion also skips a target that was destroyed but not nulled.
		if (target)
		{
			target.SendMessage("BecameVisible", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnBecameInvisible()
	{
		if (target)
		{
			target.SendMessage("BecameInvisible", SendMessageOptions.DontRequireReceiver);
		}
	}
}
