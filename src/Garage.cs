/*
 * Moves the garage camera between locators chosen by inventory slot category, and rotates the car
 * podium. SetGarageCamera records the camera's current pose as the start of a move and resets the
 * timer. FixedUpdate then steps UpdateCamera, which blends toward the chosen locator's pose and
 * field of view while bowing outward and turning toward the car along two curves. While the trail
 * category is open in the garage state, the rig creeps forward along the podium's facing each
 * step, so the trail is seen in motion.
 */
using System.Collections;
using UnityEngine;

public class Garage : MonoSingleton<Garage>
{
	public Transform carParent;

	public Animator garageCameraAnim;

	public Animator garageAnim;

	public Transform cameraTrans;

	[SerializeField]
	private Transform cameraLocatorContainer;

	[SerializeField]
	private Transform cameraCenterLocator;

	[SerializeField]
	private Camera cam;

	[SerializeField]
	private AnimationCurve cameraBowCurve;

	[SerializeField]
	private AnimationCurve lookAtCarCurve;

	[Header("Podium")]
	[SerializeField]
	private Transform swivel;

	private CameraLocator[] cameraLocators;

	private int currentSlotType;

	private int currentCameraPosID;

	private bool isOrtho;

	private Vector3 rawCameraStartPos;

	private Vector3 rawCameraPos;

	private Vector3 cameraPos;

	private Vector3 cameraPushPos;

	private Vector3 trailMove;

	private Vector3 v3Zero;

	private Vector3 trailPosDelta;

	private Quaternion rawCameraStartRot;

	private Quaternion rawCameraRot;

	private Quaternion cameraRot;

	private Quaternion atCarRot;

	private Quaternion swivelStartRot;

	private Quaternion camToCar;

	private float moveTimer;

	private float moveProgress;

	private float pushProgress;

	private float pushDistance;

	private float lookAtCarWeight;

	private IEnumerator resetSwivelIe;

	[Header("Camera")]
	public float cameraMoveSpeed = 10f;

	public static bool CorrectSwivel { get; set; }

	private void Awake()
	{
		isOrtho = cam.orthographic;
		rawCameraPos = cameraTrans.position;
		v3Zero = Vector3.zero;
		InitCameraLocators();
	}

	private void InitCameraLocators()
	{
		cameraPos = cameraTrans.position;
		// Includes inactive children. Each locator is stored at the index of its positionID. An id
		// equal to or above the locator count is dropped, a missing id leaves a null slot, and
		// among duplicate ids the last one found wins.
		CameraLocator[] foundLocators = cameraLocatorContainer.GetComponentsInChildren<CameraLocator>(true);
		cameraLocators = new CameraLocator[foundLocators.Length];
		for (int id = 0; id < cameraLocators.Length; id++)
		{
			for (int i = 0; i < foundLocators.Length; i++)
			{
				if ((int)foundLocators[i].positionID == id)
				{
					cameraLocators[id] = foundLocators[i];
				}
			}
		}
		SetGarageCamera(HtrInventory.SlotType.None);
	}

	public void SetGarageCamera(HtrInventory.SlotType _category)
	{
		// Picking the category already shown returns here, so it does not restart a move in
		// progress.
		if (currentSlotType == (int)_category)
		{
			return;
		}
		currentSlotType = (int)_category;
		switch (_category)
		{
		case HtrInventory.SlotType.None:
			currentCameraPosID = (int)CameraPositions.Overview;
			break;
		case HtrInventory.SlotType.Back:
			currentCameraPosID = (int)CameraPositions.Back;
			break;
		case HtrInventory.SlotType.Front:
			currentCameraPosID = (int)CameraPositions.Front;
			break;
		case HtrInventory.SlotType.Middle:
			currentCameraPosID = (int)CameraPositions.Middle;
			break;
		case HtrInventory.SlotType.Car:
		case HtrInventory.SlotType.Paint:
		case HtrInventory.SlotType.Decal:
			currentCameraPosID = (int)CameraPositions.Body;
			break;
		case HtrInventory.SlotType.Trail:
			currentCameraPosID = (int)CameraPositions.Trail;
			break;
		case HtrInventory.SlotType.Rims:
			currentCameraPosID = (int)CameraPositions.Rims;
			break;
		default:
			Debug.LogWarning("Unhandled CameraPosition " + _category);
			currentCameraPosID = (int)CameraPositions.Overview;
			break;
		}
		moveTimer = moveProgress = 0f;
		// The move starts from the camera's current pose, so a switch made mid-move begins from
		// there rather than jumping.
		rawCameraStartPos = cameraTrans.position;
		rawCameraStartRot = cameraTrans.rotation;
		swivelStartRot = swivel.rotation;
		trailPosDelta = v3Zero;
		float startDistance = Vector3.Distance(cameraCenterLocator.position, rawCameraStartPos);
		float targetDistance = Vector3.Distance(cameraCenterLocator.position, cameraLocators[currentCameraPosID].transform.position);
		// The bow radius is 12.5% beyond whichever endpoint is farther from the car centre. For
		// example, a start 8 units away and a target 4 units away gives 9.
		pushDistance = Mathf.Max(startDistance, targetDistance) * 1.125f;
	}

	public void CloseGarage()
	{
		SetGarageCamera(HtrInventory.SlotType.None);
		AudioController.Play("UI_Back");
	}

	private void FixedUpdate()
	{
		UpdateCamera();
	}

	private void UpdateCamera()
	{
		trailMove = v3Zero;
		if (moveProgress < 1f)
		{
			// With the default speed of 10 and a 0.02 s fixed step, the timer reaches 1 after five
			// steps. SmoothStep clamps, so progress then equals 1 and the else branch takes over.
			moveTimer += Time.fixedDeltaTime * cameraMoveSpeed;
			moveProgress = Mathf.SmoothStep(0f, 1f, moveTimer);
			pushProgress = cameraBowCurve.Evaluate(moveProgress);
			lookAtCarWeight = lookAtCarCurve.Evaluate(moveProgress);
			if (HtrGame.CurrentState == HtrGame.State.Garage && UI_Garage.CurrentCategory == HtrInventory.SlotType.Trail && !HtrGame.Transitioning)
			{
				trailMove = swivel.forward * RemoteSync.BaseSpeed * HtrInventory.SpeedMultiplier * Time.fixedDeltaTime;
			}
			Transform locator = cameraLocators[currentCameraPosID].transform;
			// trailPosDelta shifts the start point by how far the rig has crept since the move
			// began, keeping the interpolation in the moving frame.
			rawCameraPos = Vector3.Lerp(rawCameraStartPos + trailPosDelta, locator.position, moveProgress) + trailMove;
			// The push point lies on the ray from the car centre through the raw position, at
			// pushDistance. cameraBowCurve sets how far the camera is pulled toward it.
			cameraPushPos = cameraCenterLocator.position + (rawCameraPos - cameraCenterLocator.position + trailMove * 2f).normalized * pushDistance + trailMove;
			cameraPos = Vector3.Lerp(rawCameraPos, cameraPushPos, pushProgress);
			rawCameraRot = Quaternion.Lerp(rawCameraStartRot, locator.rotation, moveProgress);
			camToCar = Quaternion.LookRotation(cameraCenterLocator.position - cameraPos + trailMove);
			cameraRot = Quaternion.Lerp(rawCameraRot, camToCar, lookAtCarWeight);
			if (CorrectSwivel)
			{
				swivel.rotation = Quaternion.Lerp(swivelStartRot, Quaternion.identity, moveProgress);
			}
		}
		else
		{
			moveProgress = 1f;
			// This becomes true after the first completed move, so every later move also turns the
			// podium back to identity.
			CorrectSwivel = true;
			if (HtrGame.CurrentState == HtrGame.State.Garage && UI_Garage.CurrentCategory == HtrInventory.SlotType.Trail && !HtrGame.Transitioning)
			{
				trailMove = swivel.forward * RemoteSync.BaseSpeed * HtrInventory.SpeedMultiplier * Time.fixedDeltaTime;
				// After the move, only the trail drift changes the camera position, and the
				// rotation keeps its last computed value.
				cameraPos += trailMove;
			}
		}
		trailPosDelta += trailMove;
		transform.position += trailMove;
		cameraTrans.position = cameraPos;
		cameraTrans.rotation = cameraRot;
		float targetFov = cameraLocators[currentCameraPosID].cameraFOV;
		if (isOrtho)
		{
			// The current value is the lerp source, so at progress 1 the size snaps to the
			// locator's value.
			cam.orthographicSize = Mathf.Lerp(cam.orthographicSize, targetFov, moveProgress);
		}
		else
		{
			cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, targetFov, moveProgress);
		}
	}

	public void AddGarageRotation(float rot)
	{
		swivel.Rotate(Vector3.up, rot);
	}

	private void OnDrawGizmos()
	{
		Gizmos.color = Color.yellow;
		// Yellow marks the straight-line position, green the bow point, blue the final camera
		// position, and red a line along the camera rotation.
		Gizmos.DrawWireCube(rawCameraPos, Vector3.one * 0.5f);
		Gizmos.color = Color.green;
		Gizmos.DrawWireCube(cameraPushPos, Vector3.one * 2f);
		Gizmos.color = Color.blue;
		Gizmos.DrawWireCube(cameraPos, Vector3.one);
		Gizmos.color = Color.red;
		Gizmos.DrawLine(cameraPos, cameraPos + cameraRot * Vector3.one);
	}
}
