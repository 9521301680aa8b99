/*
 * Keeps a world-space menu floating in front of the main camera by easing it toward a point 0.75 m
 * ahead, 0.25 m lower and at least 1 m above the ICEscapes origin. Update starts moving when the
 * menu drifts past a distance or angle leeway and stops once both have converged, setting stopped
 * so later frames do nothing. resetMenuLocationImmediate clears stopped to resume the catch-up.
 * menuHidden records when the menu was hidden, and resetMenuLocationIfApplicable uses that time
 * and a visibility test to decide whether to resume.
 */
using UnityEngine;
using IxvoVo;

public class BillboardMenu : MonoBehaviour
{
    float PreferredDistanceMeters = 0.75f;
    float PreferredDistanceLeewayMeters = 0.15f;
    float PreferredOrientationLeewayDegrees = 15.0f;
    Vector3 currentPositionInTrackingSpace = new Vector3(0, 0, 3f);
    bool initialized = false;
    Quaternion currentOrientationInTrackingSpace;

    /// <summary>
    /// Each frame the menu keeps 60% of its old position or direction and takes 40% of the target.
    /// A 1 m gap therefore shrinks to 0.6, 0.36, … and falls under the 0.0075 m stop threshold
    /// after about ten frames.
    /// </summary>
    const float CONVERGENCE_SPEED = 0.6f;
    const float CONVERGENCE_SPEED_INV = 1f - CONVERGENCE_SPEED;
    bool moveTowards = false;
    bool rotateTowards = false;
    bool stopped = false;
    float lastHidden;

    // Use this for initialization
    void Start()
    {

    }

    /// <summary>
    /// Computes the preferred pose in the camera parent's local space and marks the menu
    /// initialized; it does nothing while there is no main camera.
    /// </summary>
    void InitializePosition()
    {
        if (Camera.main != null)
        {
            GetPreferredPositionAndOrientation(
                out currentPositionInTrackingSpace,
                out currentOrientationInTrackingSpace);
            initialized = true;
        }
    }

    // Update is called once per frame
    void Update()
    {
        if (Camera.main == null)
        {
            return;
        }
        if (stopped)
        {
            return;
        }

        GameObject mainCamera = ClientChooser.getMainCamera();
        Vector3 cameraPos = mainCamera.transform.position;
        Vector3 cameraForward = getCameraForwardDirection(mainCamera);
        Vector3 preferredPosition = getBillboardPreferredPosition(cameraPos, cameraForward);
        Vector3 preferredForward = cameraForward;
        Vector3 oldPosition = transform.position;
        Vector3 oldForward = getBillboardActualDirection();

        if (!moveTowards)
        {
            Vector3 delta = (preferredPosition - oldPosition);
            // Movement only starts beyond 0.15 m, so small head motion does not make the menu
            // chase the camera.
            if (delta.magnitude > PreferredDistanceLeewayMeters)
            {
                moveTowards = true;
                // A reposition always re-aims the menu too, so it never arrives facing an old
                // direction.
                rotateTowards = true; //also rotate
            }
        }
        if (moveTowards)
        {
            transform.position = CONVERGENCE_SPEED * oldPosition + CONVERGENCE_SPEED_INV * preferredPosition;

            // The stop threshold is 5% of the leeway (0.0075 m), far tighter than the start
            // threshold, which prevents starting and stopping on alternate frames.
            if ((preferredPosition - transform.position).magnitude < 0.05f * PreferredDistanceLeewayMeters)
            {
                moveTowards = false;
            }
        }
        if (!rotateTowards && Vector3.Angle(preferredForward, oldForward) > PreferredOrientationLeewayDegrees)
        {
            rotateTowards = true;
        }
        if (rotateTowards)
        {
            Vector3 newForward = CONVERGENCE_SPEED * oldForward + CONVERGENCE_SPEED_INV * preferredForward;
            newForward.Normalize();
            // The rotation is rebuilt from identity so the pitch added below does not pile up from
            // frame to frame.
            transform.rotation = Quaternion.identity;
            transform.LookAt(transform.position + newForward);
            // Tilts the menu 5° about its right axis. getBillboardActualDirection flattens the
            // forward vector, so this tilt never counts toward the 15° angle check.
            transform.RotateAround(transform.position, transform.right, 5f);

            // Rotation stops only after movement has finished, because moving always turns
            // rotation back on.
            if (Vector3.Angle(preferredForward, newForward) < 0.05f * PreferredOrientationLeewayDegrees &&
                !moveTowards)
            {
                rotateTowards = false;
            }
        }
        if (!rotateTowards && !moveTowards)
        {
            // Once both have converged the menu freezes until resetMenuLocationImmediate clears
            // this flag.
            stopped = true;
        }
    }

    /// <summary>
    /// Returns false when the menu is more than 2 units away, faces away from the camera's
    /// horizontal heading, or lies behind the camera on the horizontal plane.
    /// </summary>
    bool canCameraSeeMenu()
    {
        GameObject mainCamera = ClientChooser.getMainCamera();
        Vector3 cameraPos = mainCamera.transform.position;
        Vector3 myPos = transform.position;

        if (Vector3.Distance(cameraPos, myPos) > 2)
        {
            return false; //too far away
        }

        Vector3 cameraForward = getCameraForwardDirection(mainCamera);
        Vector3 billboardForward = getBillboardActualDirection();

        //are the two facing toward each other?
        if (Vector3.Dot(cameraForward, billboardForward) < 0)
        {
            return false;
        }

        //is the world direction from camera to menu facing opposite the camera's facing direction?
        Vector3 worldCamToMenu = myPos - cameraPos;
        worldCamToMenu.y = 0;
        worldCamToMenu.Normalize();
        if (Vector3.Dot(cameraForward, worldCamToMenu) < 0)
        {
            return false;
        }
        return true;
    }

    Vector3 getBillboardActualDirection()
    {
        Vector3 oldForward = transform.forward;
        oldForward.y = 0;
        oldForward.Normalize();
        return oldForward;
    }

    /// <summary>
    /// The vertical clamp keeps the menu at least 1 unit above the ICEscapes origin even when the
    /// camera looks down.
    /// </summary>
    Vector3 getBillboardPreferredPosition(Vector3 pos, Vector3 forward)
    {
        Vector3 newPos = pos + forward * PreferredDistanceMeters - new Vector3(0, 0.25f, 0);
        GameObject iceScapesOrigin = ICEscapesManager.Instance.getIceScapesOriginObject();
        newPos.y = Mathf.Max(iceScapesOrigin.transform.position.y + 1f, newPos.y);
        return newPos;
    }

    static Vector3 getCameraForwardDirection(GameObject camera)
    {
        Vector3 cameraForward = camera.transform.forward;

        // When the camera looks almost straight up or down, flattening its forward vector would
        // leave nearly zero length. The camera's up vector gives a usable horizontal heading
        // instead.
        if (Mathf.Abs(Mathf.Abs(Vector3.Dot(cameraForward, Vector3.up)) - 1) < 0.001f)
        {
            cameraForward = camera.transform.up;
        }
        cameraForward.y = 0;
        cameraForward.Normalize();

        return cameraForward;
    }

    void GetPreferredPositionAndOrientation(
        out Vector3 position,
        out Quaternion rotation)
    {
        GameObject mainCamera = ClientChooser.getMainCamera();
        Vector3 localCameraForward =
            mainCamera.transform.parent.InverseTransformDirection(mainCamera.transform.forward);
        localCameraForward.y = 0;
        localCameraForward.Normalize();

        position = mainCamera.transform.localPosition
            + PreferredDistanceMeters * localCameraForward
            - new Vector3(0, 0.25f, 0);
        rotation = Quaternion.LookRotation(localCameraForward, Vector3.up);
    }

    internal void resetMenuLocationIfApplicable()
    {
        // Resets when more than 3 s have passed since the last menuHidden call, or when the menu
        // is out of view. Before any hide, lastHidden is 0, so any call after 3 s of play time
        // resets.
        if (Time.time > lastHidden + 3 || !canCameraSeeMenu())
        {
            resetMenuLocationImmediate();
        }
    }

    internal void resetMenuLocationImmediate()
    {
        // Clearing stopped makes Update measure the distance and angle again and glide back in
        // front of the camera.
        GetComponent<BillboardMenu>().stopped = false;
    }

    internal void menuHidden()
    {
        lastHidden = Time.time;
    }
}
