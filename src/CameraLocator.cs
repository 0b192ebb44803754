/*
 * Tags a camera spot with a position ID and its lens value.
 */
using UnityEngine;

public class CameraLocator : MonoBehaviour {

    public CameraPositions positionID;

    [Tooltip("Ortho = Size, Persp = FOV")]
    public float cameraFOV = 5f;
}
