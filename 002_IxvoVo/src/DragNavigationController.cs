/*
 * Lets a user who holds a server-granted lock shift and turn the shared real-space centre by
 * walking and turning the AR camera while touching the screen. ToggledDragNavigationButton
 * acquires or releases the lock with a random key, and Update re-requests it every ten seconds,
 * disengaging if that fails. On pointer down, StartDragNavigation moves the stored centre offset
 * onto the marker transform and records the camera's flattened pose. Each Update then re-applies
 * the camera's movement since drag start to the marker and, for non-unique tracking areas, sends
 * the result as a telemetry packet. On pointer up the pose moves back to the centre-reposition
 * object, is stored on the server as a text record, and the lock is released.
 */
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using System.Collections;
using System.Globalization;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// Exposes one scene instance through Instance, set in Awake.
/// </summary>
public class DragNavigationController : MonoBehaviour
{
    public GameObject TouchInactiveImage;
    public GameObject TouchActiveImage;

    public static DragNavigationController Instance;

    Transform viewpointInICETransformObject;
    /// <summary>
    /// The marker's local pose is what a drag changes; it is reset from the clone each frame.
    /// </summary>
    Transform markerInViewpointTransformObject;        // this is the moving one which is dragged by the user moving the ground detection image on the glass in augmented mode
    Transform arKitInMarkerTransformObject;
    Transform clonedMarkerInViewpointTransformObject;  // copy of the marker at drag start, restored every frame before the drag is applied
    bool toggled;

    bool currentlyDragging = false;

    Vector2 touchPosition;
    /// <summary>
    /// Flattened to y = 0 and expressed in the viewpoint's space, so height changes never move the
    /// marker.
    /// </summary>
    Vector3 cameraPositionInStageSpaceAtDragStart;
    Vector3 cameraForwardInStageSpaceAtDragStart;

    // Dragging effects
    public Image OpaqueColor;
    /// <summary>
    /// 0 shows the opaque overlay during a drag; any other value hides the current scape instead.
    /// </summary>
    internal int DragEffect = 0;
    /// <summary>
    /// Copy of DragEffect taken at drag start, so OnPointerUp undoes the same effect even if
    /// DragEffect changes mid-drag.
    /// </summary>
    internal int DragEffectStarted = 0;

    bool backupARExperienceSetting;
    float nextLockRequestTime;
    /// <summary>
    /// Random lock key, reused for every refresh and for the unlock so the server can match them.
    /// </summary>
    int key;

    /// <summary>
    /// True while this client holds the centre-reposition lock.
    /// </summary>
    internal bool isEngaged()
    {
        return toggled;
    }

    private void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        UpdateDragNavigationToggleButton();
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Hide()
    {
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Does nothing unless the lock is held and the window is visible, so pointer down alone never
    /// starts a drag.
    /// </summary>
    public void StartDragNavigation(BaseEventData eventData)
    {
        if (toggled && IxvoVo.ApplicationStateManager.Instance.IsWindowVisible())
        {
            // Reset transforms
            GameObject markerTransform = IxvoVo.EntityManager.Instance.getVirtualCameraTransformGameObject();
            // The stored centre offset moves onto the marker and the centre object is zeroed, so
            // during the drag the marker alone carries the offset; OnPointerUp reverses this swap.
            GameObject centerRepositionTransform = IxvoVo.EntityManager.Instance.getCamCenterRepositionObject();
            markerTransform.transform.localPosition = centerRepositionTransform.transform.localPosition;
            markerTransform.transform.localRotation = centerRepositionTransform.transform.localRotation;
            centerRepositionTransform.transform.localPosition = Vector3.zero;
            centerRepositionTransform.transform.localRotation = Quaternion.identity;

            viewpointInICETransformObject = IxvoVo.EntityManager.Instance.getViewpointGameObject().transform;
            markerInViewpointTransformObject = IxvoVo.EntityManager.Instance.getVirtualCameraTransformGameObject().transform;
            arKitInMarkerTransformObject = IxvoVo.EntityManager.Instance.getCamCalibrateToWSObject().transform;

            // Created once and parented beside the marker, so copying world pose here makes its
            // local pose equal the marker's, which Update then copies back.
            if (clonedMarkerInViewpointTransformObject == null)
            {
                clonedMarkerInViewpointTransformObject = new GameObject().transform;
                clonedMarkerInViewpointTransformObject.transform.parent = markerInViewpointTransformObject.transform.parent;
            }

            // copy the marker so it can be restored each frame while dragging
            clonedMarkerInViewpointTransformObject.transform.position = markerInViewpointTransformObject.transform.position;
            clonedMarkerInViewpointTransformObject.transform.rotation = markerInViewpointTransformObject.transform.rotation;

            Vector3 cameraPositionInWorldSpace = ClientChooser.getMainCamera().transform.position;
            cameraPositionInWorldSpace.y = 0;
            cameraPositionInStageSpaceAtDragStart = viewpointInICETransformObject.InverseTransformPoint(cameraPositionInWorldSpace);

            Vector3 cameraForwardAtDragStart = ClientChooser.getMainCamera().transform.forward;
            cameraForwardAtDragStart.y = 0;
            cameraForwardAtDragStart.Normalize();
            cameraForwardInStageSpaceAtDragStart = viewpointInICETransformObject.InverseTransformDirection(cameraForwardAtDragStart);

            // Snapshot the chosen effect for OnPointerUp.
            DragEffectStarted = DragEffect;
            if (DragEffectStarted == 0)
            {
                // Opaque Color
                if (OpaqueColor != null)
                {
                    OpaqueColor.gameObject.SetActive(true);
                }
            }
            else
            {
                // Hide Geometry
                IxvoVo.ICEscapesManager.Instance.hideCurrentIceScape();

                // Semi-Transparency
                backupAlphaValue = ClientChooser.getMainCamera().GetComponent<IxvoVo.SemiTransparentPass>().AlphaValue;
            }

            currentlyDragging = true;
        }
    }

    /// <summary>
    /// Alpha restored on pointer up; 0.75 applies only if no semi-transparent drag ever recorded
    /// one.
    /// </summary>
    float backupAlphaValue = 0.75f;

    void Update()
    {
        if (IxvoVo.ApplicationStateManager.Instance.IsWindowVisible())
        {
            // Re-requests the lock every 10 seconds with the same key; a refused refresh calls the
            // toggle, which sends an unlock and disengages.
            if (toggled && Time.time > nextLockRequestTime)
            {
                nextLockRequestTime = Time.time + 10.0f;
                // Refresh the lock
                if(!((IxvoVo.ConnectionManager.Instance.getCommand(typeof(RequestCenterRepositionLockCommandInvoker)) as RequestCenterRepositionLockCommandInvoker).requestCenterRepositionLock(key)))
                {
                    ToggledDragNavigationButton();
                }
            }
            // Rebuilds the marker pose from the drag-start copy every frame, so deltas are applied
            // once in total rather than accumulating frame after frame.
            if (toggled && currentlyDragging)
            {
                // Reset to original position so that there are no additional errors beside already made

                markerInViewpointTransformObject.localPosition = clonedMarkerInViewpointTransformObject.localPosition;
                markerInViewpointTransformObject.localRotation = clonedMarkerInViewpointTransformObject.localRotation;
                 
                // Translation
                Vector3 cameraPositionInWorldSpace = ClientChooser.getMainCamera().transform.position;     // Camera
                cameraPositionInWorldSpace.y = 0;
                Vector3 cameraPositionInStageSpace = viewpointInICETransformObject.InverseTransformPoint(cameraPositionInWorldSpace);
                
                //Rotation
                Vector3 cameraForwardInWorldSpace = ClientChooser.getMainCamera().transform.forward;       // Camera Foward
                cameraForwardInWorldSpace.y = 0;
                cameraForwardInWorldSpace.Normalize();
                Vector3 cameraForwardInStageSpace = viewpointInICETransformObject.InverseTransformDirection(cameraForwardInWorldSpace);

                // Calculate Delta in XZ Plane
                float angleZXInCameraAtDragStartInStageSpace = Mathf.Atan2(cameraForwardInStageSpaceAtDragStart.z, cameraForwardInStageSpaceAtDragStart.x);
                float angleZXInCameraNowInStageSpace = Mathf.Atan2(cameraForwardInStageSpace.z, cameraForwardInStageSpace.x);
                // Heading change since drag start, in degrees; e.g. forward from +x (0 rad) to +z
                // (π/2 rad) gives 90. Crossing ±180° can yield 350 instead of −10, which is the
                // same rotation.
                float deltaAngleZXInStageSpace = (angleZXInCameraNowInStageSpace - angleZXInCameraAtDragStartInStageSpace) * Mathf.Rad2Deg;

                // The double negation cancels, so these two lines add start minus current camera
                // position; e.g. camera moving from (1,0,2) to (1.5,0,2) shifts the marker by
                // (−0.5,0,0).
                markerInViewpointTransformObject.localPosition += -1 * (-1 * cameraPositionInStageSpaceAtDragStart);
                markerInViewpointTransformObject.localPosition += -1 * cameraPositionInStageSpace;
                
                Vector3 cameraPositionInWorldAtStart = ClientChooser.getMainCamera().transform.position;
                // Turns the marker about world up through the viewpoint's origin by the heading
                // change.
                markerInViewpointTransformObject.RotateAround(viewpointInICETransformObject.transform.position, Vector3.up, 1 * deltaAngleZXInStageSpace);
                Vector3 cameraPositionInWorldAtEnd = ClientChooser.getMainCamera().transform.position;
                // Moves the marker back by however far the rotation shifted the main camera, so
                // when the camera follows the marker, turning changes its view but not its
                // position.
                markerInViewpointTransformObject.position += -1 * (cameraPositionInWorldAtEnd - cameraPositionInWorldAtStart);

                // For tracking areas other than the unique one, the current offset and yaw are
                // broadcast every frame while dragging.
                if (IxvoVo.Settings.getTrackingAreaHash() != IxvoVo.Settings.UNIQUE_TRACKING_AREA_LOCATION_HASH)
                {
                    SetRealSpaceCentreUpdate setRealSpaceCentreUpdate = new SetRealSpaceCentreUpdate();
                    setRealSpaceCentreUpdate.timestamp = IxvoVo.Multiplayer.CentralizedTelemetryService.GetDateTimeAsLong();
                    setRealSpaceCentreUpdate.locationHash = IxvoVo.Settings.getTrackingAreaHash();
                    setRealSpaceCentreUpdate.experienceCode = IxvoVo.Settings.ExperienceCode;
                    setRealSpaceCentreUpdate.positionOffset = markerInViewpointTransformObject.transform.localPosition;
                    setRealSpaceCentreUpdate.yawRotation = markerInViewpointTransformObject.transform.localRotation.eulerAngles.y;

                    IxvoVo.Multiplayer.MultiplayerManager.Instance.centralizedTelemetryService.SendSelfPacket(setRealSpaceCentreUpdate);
                }
            }
        }
    }

    /// <summary>
    /// Latest centre update handed to ProcessRealSpaceCentreUpdate; it stays until
    /// ResetRealSpaceCentreUpdate clears it and is read through getRealSpaceCenterUpdate.
    /// </summary>
    SetRealSpaceCentreUpdate? newSetRealSpaceCentreUpdate;

    public SetRealSpaceCentreUpdate? getRealSpaceCenterUpdate()
    {
        return newSetRealSpaceCentreUpdate;
    }

    public void ResetRealSpaceCentreUpdate()
    {
        newSetRealSpaceCentreUpdate = null;
    }

    public void ProcessRealSpaceCentreUpdate(SetRealSpaceCentreUpdate setRealSpaceCentreUpdate)
    {
        newSetRealSpaceCentreUpdate = setRealSpaceCentreUpdate;
    }

    /// <summary>
    /// Coroutine that writes an update's offset and yaw onto the centre-reposition object, then
    /// yields one frame.
    /// </summary>
    IEnumerator TemporarilyUpdateRealSpaceCentre(SetRealSpaceCentreUpdate setRealSpaceCentreUpdate)
    {
        GameObject centerRepositionTransform = IxvoVo.EntityManager.Instance.getCamCenterRepositionObject();

        centerRepositionTransform.transform.localPosition = setRealSpaceCentreUpdate.positionOffset;
        centerRepositionTransform.transform.localRotation = Quaternion.Euler(0, setRealSpaceCentreUpdate.yawRotation, 0);

        yield return null;
    }

    // Toggle the drag navigation lock
    public bool ToggledDragNavigationButton()
    {
        // Returns false only when a lock request is refused; unlocking always reports success.
        bool success = false;
        if (!toggled)
        {
            // Random.Range with ints excludes the upper bound, so keys run from 1 to 2147483646
            // and are never 0.
            key = Random.Range(1, 2147483647);
            // lock
            success = (IxvoVo.ConnectionManager.Instance.getCommand(typeof(RequestCenterRepositionLockCommandInvoker)) as RequestCenterRepositionLockCommandInvoker).requestCenterRepositionLock(key);
            if (success)
            {
                Debug.Log("Locked Drag World Movement.");
                toggled = true;
                // The first refresh falls due ten seconds after the lock is gained.
                nextLockRequestTime = Time.time + 10.0f;
            }
        }
        else
        {
            Debug.Log("Unlocked Drag World Movement.");
            success = true;
            (IxvoVo.ConnectionManager.Instance.getCommand(typeof(RequestCenterRepositionLockCommandInvoker)) as RequestCenterRepositionLockCommandInvoker).requestCenterRepositionUnlock(key);
            // Cleared regardless of the unlock request's outcome.
            toggled = false;                
        }
        UpdateDragNavigationToggleButton();
        return success;
    }

    void UpdateDragNavigationToggleButton()
    {

    }

    public void OnPointerDown(BaseEventData eventData)
    {
        Debug.Log("OnPointerDown Detected!");

        StartDragNavigation(eventData);
    }

    /// <summary>
    /// Only stores the pointer position; the cast assumes the event is a PointerEventData.
    /// </summary>
    public void OnDrag(BaseEventData eventData)
    {
        Debug.Log("OnDrag Detected!");
        PointerEventData pointerEventData = eventData as PointerEventData;
        touchPosition = pointerEventData.position;
    }

    public void OnPointerUp(BaseEventData eventData)
    {
        Debug.Log("OnPointerUp Detected!");
        // Captured before clearing, so the pose hand-back below runs only if StartDragNavigation
        // actually began a drag.
        bool wasDragging = currentlyDragging;
        currentlyDragging = false;

        // Undoes whichever effect was chosen at drag start.
        if (DragEffectStarted == 0)
        {
            // Opaque Color
            if (OpaqueColor != null)
            {
                OpaqueColor.gameObject.SetActive(false);
            }          
        }
        else
        {
            // Show Geometry
            IxvoVo.ICEscapesManager.Instance.showCurrentIceScape();

            // Semi-Transparency
            ClientChooser.getMainCamera().GetComponent<IxvoVo.SemiTransparentPass>().AlphaValue = backupAlphaValue;
        }

        // Moves the dragged pose from the marker back into the centre-reposition object and zeroes
        // the marker, reversing the swap made at drag start.
        if (wasDragging)
        {
            // Reset transforms
            GameObject markerTransform = IxvoVo.EntityManager.Instance.getVirtualCameraTransformGameObject();
            GameObject centerRepositionTransform = IxvoVo.EntityManager.Instance.getCamCenterRepositionObject();
            centerRepositionTransform.transform.localPosition = markerTransform.transform.localPosition;
            centerRepositionTransform.transform.localRotation = markerTransform.transform.localRotation;
            markerTransform.transform.localPosition = Vector3.zero;
            markerTransform.transform.localRotation = Quaternion.identity;

            if (IxvoVo.Settings.getTrackingAreaHash() != IxvoVo.Settings.UNIQUE_TRACKING_AREA_LOCATION_HASH)
            {

                // Stores the final centre under a key made from "CENTER_REPOSITION," and the
                // tracking-area hash.
                IxvoVo.EntityManager.updateGenericServerDataFromClient("CENTER_REPOSITION," + IxvoVo.Settings.getTrackingAreaHash(), getCenterRepositionString());
            }

        }

        // Releases the lock after every pointer up, so each drag needs navigation to be engaged
        // again.
        if (toggled)
        {
            // toggle back to disable movement engagement
            ToggledDragNavigationButton();
        }
    }

    /// <summary>
    /// Builds "timestamp,x,y,z,yaw" from the centre-reposition object's local pose, e.g.
    /// "…,1.5,0,-2,90"; invariant culture keeps '.' as the decimal separator.
    /// </summary>
    static string getCenterRepositionString()
    {
        GameObject markerTransform = IxvoVo.EntityManager.Instance.getCamCenterRepositionObject();
        string ret = "";
        Vector3 pos = markerTransform.transform.localPosition;
        Vector3 rot = markerTransform.transform.localRotation.eulerAngles;
        ret += IxvoVo.Multiplayer.CentralizedTelemetryService.GetDateTimeAsLong() + "," + pos.x.ToString(CultureInfo.InvariantCulture) + "," + pos.y.ToString(CultureInfo.InvariantCulture) + "," + pos.z.ToString(CultureInfo.InvariantCulture) + "," + rot.y.ToString(CultureInfo.InvariantCulture);
        return ret;
    }
}
