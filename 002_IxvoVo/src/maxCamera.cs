/*
 * Orbits, zooms and pans a camera around a target in LateUpdate. Right-drag turns it, the scroll
 * wheel or a two-finger pinch changes distance, and left-drag on a scene object pans the target
 * across the ground plane. Rotation and distance chase their desired values each frame. The camera
 * is then placed at the target minus the rotated forward vector times the current distance, minus
 * targetOffset. Init runs on enable and on start, builds a target if none is set, and reads the
 * starting angles and distance from the transform.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.EventSystems;

[AddComponentMenu("Camera-Control/3dsMax Camera Style")]
public class maxCamera : MonoBehaviour
{
    public Transform target;
    public Vector3 targetOffset;
    public float distance = 5.0f;
    public float maxDistance = 20;
    public float minDistance = 0.6f;
    public float xSpeed = 200.0f;
    public float ySpeed = 200.0f;
    public int yMinLimit = -80;
    public int yMaxLimit = 80;
    public int zoomRate = 40;
    public float panSpeed = 0.3f;
    public float zoomDampening = 5.0f;
    public int ignoreLayer;

    private float xDeg = 0.0f;
    private float yDeg = 0.0f;
    private float currentDistance;
    [HideInInspector]
    public float desiredDistance;
    private Quaternion currentRotation;
    private Quaternion desiredRotation;
    private Quaternion rotation;
    private Vector3 position;

    bool dragging = false;

    float pinchdistance = 0;
    EventSystem eventsystem = null;

    void Start()
    {
        eventsystem = FindObjectOfType<EventSystem>();
        Init();
    }
    void OnEnable() { Init(); }

    public void Init()
    {
        //If there is no target, create a temporary target at 'distance' from the cameras current viewpoint
        if (!target)
        {
            GameObject go = new GameObject("Cam Target");
            go.transform.position = transform.position + (transform.forward * distance);
            target = go.transform;
        }

        // distance is overwritten with the measured gap, so its inspector value matters only when
        // a target has to be built.
        distance = Vector3.Distance(transform.position, target.position);
        currentDistance = distance;
        desiredDistance = distance;

        //be sure to grab the current rotations as starting points.
        position = transform.position;
        rotation = transform.rotation;
        currentRotation = transform.rotation;
        desiredRotation = transform.rotation;

        // Angle alone covers 0 to 180 degrees, and the cross product's sign picks the other half.
        // A camera turned 90 degrees one way gets 90, and the other way gets 270.
        xDeg = Vector3.Angle(Vector3.right, transform.right);

        var rotationAxis = Vector3.Cross(Vector3.right, transform.right);
        if (rotationAxis.y < 0)
        {
            xDeg = 360 - xDeg;
        }
        // based on cam y position, left or right of target just reverses sign.
        yDeg = Vector3.Angle(Vector3.up, transform.up);
    }

    void LateUpdate()
    {
        var overUI = true;
        // overUI ends up true when there is no event system or the pointer is not over UI, and it
        // gates left-click panning.
        if (eventsystem)  overUI = !eventsystem.IsPointerOverGameObject();

        //Mouse
        if (Input.GetMouseButton(1))
        {
            // Turning skips the press frame, so the first axis delta is not applied; on that frame
            // two touches set the pinch baseline.
            if (!Input.GetMouseButtonDown(1))
            {
                xDeg += Input.GetAxis("Mouse X") * xSpeed * 0.02f;
                yDeg -= Input.GetAxis("Mouse Y") * ySpeed * 0.02f;
                yDeg = ClampAngle(yDeg, yMinLimit, yMaxLimit);
                desiredRotation = Quaternion.Euler(yDeg, xDeg, 0);
            }else if (Input.touchCount > 1)
            {
                pinchdistance = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
            }
        }
        else
        {
            RaycastHit hit;
            if (Input.GetMouseButtonDown(0) & overUI && Physics.Raycast(Camera.main.ScreenPointToRay(Input.mousePosition), out hit, 1000))
            {
                Debug.Log(hit.transform.gameObject.layer.ToString());
                // Only hits on layers numbered below ignoreLayer start a pan, and only while no
                // pan is running.
                if (hit.transform.gameObject.layer < ignoreLayer && !dragging)
                {
                    StartCoroutine(DragTarget(Input.mousePosition));
                }
            }
        }

        currentRotation = transform.rotation;
        // Moves a fraction deltaTime × zoomDampening of the way each frame; at 60 fps with 5, that
        // is about 8%.
        rotation = Quaternion.Lerp(currentRotation, desiredRotation, Time.deltaTime * zoomDampening);
        transform.rotation = rotation;

        float wheelscroll = Input.GetAxis("Mouse ScrollWheel");

        if (Input.touchCount > 1)
        {
            float newDist = Vector2.Distance(Input.touches[0].position, Input.touches[1].position);
            // Each pixel the fingers spread counts as 0.0005 of scroll, so widening by 200 pixels
            // gives 0.1 and zooms in.
            wheelscroll = 0.0005f * (newDist - pinchdistance);
            pinchdistance = newDist;
        }

        // The step is scaled by the distance itself, so zoom is relative. Example: scroll 0.1,
        // deltaTime 0.02, zoomRate 40 and distance 10 give a step of 0.8, down to 9.2.
        desiredDistance -= wheelscroll * Time.deltaTime * zoomRate * Mathf.Abs(desiredDistance);
        desiredDistance = Mathf.Clamp(desiredDistance, minDistance, maxDistance);

        currentDistance = Mathf.Lerp(currentDistance, desiredDistance, Time.deltaTime * zoomDampening);

        position = target.position - (rotation * Vector3.forward * currentDistance + targetOffset);
        transform.position = position;
    }

    IEnumerator DragTarget(Vector3 startingHit)
    {
        dragging = true;
        Vector3 startTargetPos = target.position;
        while (Input.GetMouseButton(0) && !Input.GetMouseButton(1))
        {
            Vector3 mousePosF = Input.mousePosition - startingHit;
            // Pan speed grows with camera height: at y = 10, 100 pixels move the target 5 units.
            // Offsets are measured from startTargetPos and startingHit, so errors do not build up.
            // Releasing the left button or pressing the right ends the pan.
            Vector3 amount = (0.005f * transform.position.y) * mousePosF;
            Vector3 current = transform.forward;
            // Flattening forward keeps the pan on the horizontal plane even when the camera tilts
            // down.
            current.y = 0;
            target.position = startTargetPos - (transform.right * amount.x) - (current.normalized * amount.y);
            yield return null;
        }
        dragging = false;
    }

    static float ClampAngle(float angle, float min, float max)
    {

        // Wraps only once and then clamps to the pitch limits. Example: -400 becomes -40, which
        // lies inside the -80 to 80 range.
        if (angle < -360)
            angle += 360;
        if (angle > 360)
            angle -= 360;
        return Mathf.Clamp(angle, min, max);
    }
}
