using UnityEngine;

/// <summary>
/// Forwards this renderer's visibility callbacks to another object, which need not handle them.
/// </summary>
public class EventRelay : MonoBehaviour
{
	public GameObject target;

	private void OnBecameVisible()
	{
		// The Unity bool cast also skips a target that was destroyed but not nulled.
		if ((bool)target)
		{
			target.SendMessage("BecameVisible", SendMessageOptions.DontRequireReceiver);
		}
	}

	private void OnBecameInvisible()
	{
		if ((bool)target)
		{
			target.SendMessage("BecameInvisible", SendMessageOptions.DontRequireReceiver);
		}
	}
}
