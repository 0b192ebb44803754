/*
 * Copies selected position axes, Euler rotation axes and the local scale from a target transform
 * every frame. With no target assigned, it looks up the GameObject named Ship.
 */
using UnityEngine;

public class MatchTransform : MonoBehaviour 
{
	public Transform targetTransform;

	public bool matchPosition;

	public bool posX;
	public bool posY;
	public bool posZ;

	public bool matchRotation;

	public bool rotX;
	public bool rotY;
	public bool rotZ;

	public bool matchScale;

	Transform t;

	void Start () 
	{
		t = transform;
	}


	void Update () 
	{
		if (!targetTransform)
		{
			targetTransform = GameObject.Find ("Ship").transform;
		}
		
		if (matchPosition) 
		{
			t.position = new Vector3(posX ? targetTransform.position.x : t.position.x
									, posY ? targetTransform.position.y : t.position.y
									, posZ ? targetTransform.position.z : t.position.z);
		}

		if (matchRotation) 
		{
			// Rotation is rebuilt from Euler angles axis by axis, so axes left unselected keep
			// this object's current angles.
			t.rotation = Quaternion.Euler(new Vector3(
					rotX ? targetTransform.eulerAngles.x : t.eulerAngles.x
					, rotY ? targetTransform.eulerAngles.y : t.eulerAngles.y
					, rotZ ? targetTransform.eulerAngles.z : t.eulerAngles.z)
				);
		}

		if (matchScale) 
		{
			t.localScale = targetTransform.localScale;
		}
	}
}
