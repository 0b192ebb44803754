/*
 * Spins its object around a set axis vector at a set speed per second in a chosen space,
 * optionally starting from a random angle.
 */
using UnityEngine;

public class Rotator : MonoBehaviour 
{

    [SerializeField]
    private float speed;
    [SerializeField]
    private Vector3 vector;
    [SerializeField]
    private bool randomOffset = false;

    private Transform myTrans;
    private Vector3 newEulerAngle;
    [SerializeField]
    private Space space;

    private void Start()
    {
        myTrans = transform;
        // Random.Range with ints returns 0 to 359, so the start offset is the vector times a whole
        // number, applied in local space.
        if (randomOffset)
            myTrans.Rotate(vector * Random.Range(0, 360));
    }

    private void Update()
    {
        myTrans.Rotate(vector * speed * Time.deltaTime, space);


    }






}
