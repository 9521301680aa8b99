/*
 * Orbits this object each frame around orbitCenter's current position, about the rotationDirection
 * axis.
 */
using UnityEngine;

public class rotateWorldAxis : MonoBehaviour
{

    public Vector3 centerPoint;
    public GameObject orbitCenter;
    Vector3 orbitPosition;
    public Vector3 rotationDirection;
    public float smoothTime;
    float convertedTime = 200f;
    float smooth;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        orbitPosition = orbitCenter.transform.position;
        // The degrees per frame scale with frame time, so smoothTime 0.1 gives 0.1 × 200 = 20
        // degrees per second.
        smooth = Time.deltaTime * smoothTime * convertedTime;

        transform.RotateAround(orbitPosition, rotationDirection, smooth);
    }
}
