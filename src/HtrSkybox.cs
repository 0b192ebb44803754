/*
 * Keeps the skybox centred on the player and turns each parallax layer about the vertical axis.
 */
using UnityEngine;

public class HtrSkybox : MonoBehaviour {

    public SkyboxLayer[] paralaxLayers;

    [System.Serializable]
    public struct SkyboxLayer
    {
        public Transform transform;
        public float rotationMultiplier;
    }


    internal void UpdateSkybox()
    {
        transform.position = HtrGame.Player.transform.position;
        for(int i = 0; i < paralaxLayers.Length; i++)
        {
            // A layer's yaw is the smoothed player rotation times its multiplier, e.g. 90 × 0.5
            // gives 45 degrees.
            paralaxLayers[i].transform.rotation = Quaternion.Euler(0, HtrPlayer.SmoothedRotation * paralaxLayers[i].rotationMultiplier, 0);
        }
    }
}
