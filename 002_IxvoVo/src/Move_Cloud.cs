/*
 * Moves a cloud along its local x axis while the static moving flag, shared by every instance, is
 * true; once world x passes XMax it reappears at XMin with random height, depth and yaw, and a new
 * speed between 0.07 and 0.08.
 */
using UnityEngine;

public class Move_Cloud : MonoBehaviour
{
    public float speed = 30f;
    public static bool moving = true;
    public Transform moveCloud;

    public float XMax = 600f;
    public float XMin = -600f;
    public float YMax = 300f;
    public float YMin = 200f;
    public float ZMax = 600f;
    public float ZMin = -600f;

    void Update()
    {
        if (moving) transform.Translate(speed, 0f, 0f * Time.deltaTime);
        if (transform.position.x > XMax)
        {
            transform.position = new Vector3(XMin,
                UnityEngine.Random.Range(YMin, YMax), UnityEngine.Random.Range(ZMin, ZMax));

            transform.localRotation = Quaternion.Euler(0f, UnityEngine.Random.Range(0,360), 0f);
            speed = UnityEngine.Random.Range(0.07f, 0.08f);
        }
    }
}
