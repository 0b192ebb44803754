/*
 * A UnityEvent that stores the last value passed to Invoke, then notifies listeners.
 */
using UnityEngine;
using UnityEngine.Events;

public class UpdateEvent<T> : UnityEvent<T>
{
	public T currentValue;
	
	public void Invoke (T currentValue)
	{
		this.currentValue = currentValue;
		base.Invoke(currentValue);
	}
}
