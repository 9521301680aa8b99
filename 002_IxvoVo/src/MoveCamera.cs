/*
 * Drives the camera GameObject this component sits on from mouse drags, the scroll wheel and
 * keyboard axes, and also handles reset, overhead and level view changes. Outside code picks a
 * mouse mode through the UserCameraInteraction*Start and *End pairs, and Update then runs the
 * matching Process* step once per frame. After that step, Update applies the wheel, clamps the
 * height and toggles anti-shimmering on the main camera's CTAA_PC component. Reset, overhead and
 * level views first go through stopThenDoAction, and the animated ones then hand a BookmarkScene
 * to CameraControl.goTo. cameraVelocity is shared by mouse moving, panning and keyboard movement,
 * and changes only through SetCameraVelocity.
 */
using IxvoVo;
using AldeVan;
using static AldeVan.Animation;
using System;
using System.Collections;
using System.Collections.Generic;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using UnityEngine.EventSystems;
using Assets.IxvoVo.Scripts.Utilities;
using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;

/**
 MoveCamera allows the camera to move around with the mouse and keys.

 The cursor changes with the direction of camera movement:

NorthCursor.tga - .cur
The image “NorthCursor.tga” was added to the project as an element of type Texture2D.

<a href="https://docs.unity3d.com/ScriptReference/Cursor.SetCursor.html">https://docs.unity3d.com/ScriptReference/Cursor.SetCursor.html</a>

<a href="https://answers.unity.com/questions/1049384/cursorsetcursor-custom-pointer-too-big.html">https://answers.unity.com/questions/1049384/cursorsetcursor-custom-pointer-too-big.html</a>
*/
public class MoveCamera : MonoBehaviour
{
    /// <summary>
    /// Only the Start and End methods write this, and Update runs at most one Process* method per
    /// frame depending on its value.
    /// </summary>
    private InteractionState interactionState = InteractionState.None;
    /// <summary>
    /// Average world position of the selected entities, set by RotateAroundEntity and kept until
    /// that method runs again.
    /// </summary>
    private Vector3 rotationCenter;

    private const float ROTATE_ABOUT_ENTITY_DEGREES_PER_SECOND = 10f; //camera rotation speed

    private enum InteractionState { None, Moving, Panning, Dragging };
    /// <summary>
    /// Cleared at every interaction start and end, and set only in a frame where the mouse actually
    /// moved, panned or dragged the camera.
    /// </summary>
    public bool CameraInteracted { get; private set; }

    /// <summary>
    /// Setting true calls RotateAroundEntity, which turns rotation on only when something is
    /// selected, so with an empty selection the property still reads false. Setting false just
    /// stops the per-frame orbit.
    /// </summary>
    public bool RotatingAroundEntity { //Property
        internal set
        {
            if (value == true)
            {//if true
                RotateAroundEntity();
            } else {
                this.isRotatingAroundEntity = false;
            }
        }
        get
        {
            return this.isRotatingAroundEntity;
        }
    }

    /// <summary>
    /// In ResetViewInternal, a point with any coordinate whose magnitude exceeds this is logged and
    /// left out of the framing.
    /// </summary>
    private const float MAX_OPTIMAL_DISTANCE = 2.54E6f; //2.54E6f meters;  about 2.5 million m = 100 million inch

    /// <summary>
    /// Reset view places the camera this far in -z from the nearest entity point, or this high
    /// above it in overhead view.
    /// </summary>
    private const float BACKUP_DIST = 7.5f;
    private const float DEFAULT_CAMERA_HEIGHT = 1.25f;
	/// <summary>
	/// After sorting by x, neighbouring points more than this far apart in x start a new cluster.
	/// </summary>
	private const float CLUSTER_DISTANCE = 25f;

    private bool isRotatingAroundEntity = false;

    /// <summary>
    /// Main camera position seen in the previous AdjustCTAAWhileMoving call, used to detect motion
    /// between frames.
    /// </summary>
    private Vector3 oldCamPos; //position of the camera in the previous frame

    public Texture2D NorthCursor;
    public Texture2D EastCursor;
    public Texture2D SouthCursor;
    public Texture2D WestCursor;
    public Texture2D NorthEastCursor;
    public Texture2D SouthEastCursor;
    public Texture2D SouthWestCursor;
    public Texture2D NorthWestCursor;
    public Texture2D DragCursor;

    /// <summary>
    /// Set in Awake, so if several instances exist, the last one to wake is the one stored here.
    /// </summary>
    public static MoveCamera Instance;

    private void Awake()
    {
        Instance = this;
    }

    private Vector3 startMousePosition;
    private Vector3 startCameraPosition;

    /// <summary>
    /// Moving and panning divide cameraVelocity times the pixel offset beyond the dead zone by
    /// this. For example, 120 px with velocity 5 gives 5 * (120 - 20) / 200 = 2.5.
    /// </summary>
    private const float MOUSE_TO_VELOCITY_FACTOR = 200f; // mouse * velocity * factor
    private const float PANNING_VELOCITY_FACTOR = 0.025f; // mouse * velocity * factor
    private const float DRAGGING_SCALE_FACTOR = 0.025f;
    /// <summary>
    /// Yaw per frame is ROTATION_MULTIPLIER times the horizontal pixel offset beyond the dead zone,
    /// divided by this. A 220 px offset gives 0.5 * 200 / 100 = 1 degree.
    /// </summary>
    private const float MOUSE_TO_ROTATION_FACTOR = 100f; //rotation = mousemovement (forward-backward,left-right) * MOUSE_TO_ROTATION_FACTOR
    private float ROTATION_MULTIPLIER = 0.5f;
    private const float MAX_VELOCITY = 0.2f;
    private const float MAX_PANNING_VELOCITY = 0.25f;
    private const float MAX_ROTATION = 4.0f;

    /// <summary>
    /// Mouse offsets from the click point up to this many pixels on an axis produce no motion on
    /// that axis.
    /// </summary>
    private const float MOUSE_NO_MOVEMENT_ZONE = 20f; //mouse velocity < MOUSE_NO_MOVEMENT_ZONE is scaled to zero velocity

    private const float WHEEL_TO_PITCH_FACTOR = 10;

    public const float initialCameraVelocity = 5f;
    public const float defaultFastCameraVelocity = 50;
	
	/// <summary>
	/// Changes only through SetCameraVelocity, which keeps it strictly between MIN_SPEED and
	/// MAX_SPEED.
	/// </summary>
	private float cameraVelocity;
    /// <summary>
    /// Last value pushed to the speed display. Both UpdateSpeedText overloads compare against it,
    /// and it can hold a mouse-derived speed rather than cameraVelocity.
    /// </summary>
    private float oldCameraVelocity;
    /// <summary>
    /// Velocity steps scale by this power, so an amount of 2 multiplies or divides the speed by
    /// 1.21.
    /// </summary>
    private const float VelocityIncreasePower = 1.1f;
    /// <summary>
    /// Starts true so that the first stationary frame switches anti-shimmering on.
    /// </summary>
    private bool ctaaMoving = true;

    private const float KEYBOARD_ROTATION_FACTOR = 100f;

    private const float MIN_SPEED = 0.1f;
    private const float MAX_SPEED = 55f;

    private void Start()
    {
        Debug.Log(gameObject.name + " started.");
        this.SetCameraVelocity(initialCameraVelocity);
    }

	/// <summary>
	/// Time.time of the most recent frame in which mouse moving, panning or dragging changed the
	/// camera.
	/// </summary>
	internal static float lastMouseMoveTime;
    /// <summary>
    /// Set by OverheadViewInternal and cleared only by LevelViewInternal. While set, the wheel
    /// dollies instead of pitching, Moving drags the view over the ground, panning is skipped and
    /// dragging can start.
    /// </summary>
    private bool isOverheadViewActive = false; 
    /// <summary>
    /// Becomes true once the mouse leaves its click position during Moving or Panning, and is reset
    /// at each Move or Pan start and end.
    /// </summary>
    internal bool mouseHasChangedSinceStartClick;

    void Update()
    {
        // Returning here also skips the height clamp and the anti-shimmer update for this frame.
        if (ApplicationStateManager.Instance.IsWindowVisible() == false || UserInteractionManager.Instance.AllowUserCameraMovement == false)
        {
            return;
        }

        if (interactionState == InteractionState.Moving)
        {
            ProcessCameraMovement();
        }

        if (interactionState == InteractionState.Panning && !this.isOverheadViewActive)
        {
            ProcessCameraPanning();
        }

        if (interactionState == InteractionState.Dragging) //include drag camera
        {
            ProcessCameraDragging();
        }

        ////If we want to rotate around the entity...
        if (isRotatingAroundEntity)
        {
            ProcessCameraRotateAroundEntity();
        }


        // The wheel only acts when the pointer is not over a UI element, the application has focus
        // and the mouse lies inside the screen.
        if (!EventSystem.current.IsPointerOverGameObject() && Application.isFocused && Input.mousePosition.x >= 0 && Input.mousePosition.x < Screen.width && Input.mousePosition.y >= 0 && Input.mousePosition.y < Screen.height)
        {
            ProcessMouseWheelPitch();
        }

        // Clamping after every movement step, and before the anti-shimmer check, means that check
        // compares the final position for the frame.
        EnsureCameraAboveGround();
        AdjustCTAAWhileMoving ();
    }

    /// <summary>
    /// A moving frame turns anti-shimmering off and sets ctaaMoving. The first still frame after
    /// that turns it on and clears the flag. Any later still frame that finds it on turns it off
    /// again, so it stays on for one still frame unless other code sets it.
    /// </summary>
    private void AdjustCTAAWhileMoving()
    {
        // If camera is moving, AntiShimmering is turned off, and CTAA anti-shimmering is turned on once camera stops moving.  
        // Check to see if camera's position changes.
        GameObject mainCamGameObject = ClientChooser.getMainCamera();
        // Without a CTAA_PC component only oldCamPos is updated.
        CTAA_PC camtaa = mainCamGameObject.GetComponent<CTAA_PC>();
        if (camtaa != null)
        {
            if (mainCamGameObject.transform.position != oldCamPos)
            { // Camera is MOVING
                if (camtaa.AntiShimmerMode == true)
                {
                    camtaa.AntiShimmerMode = false; // Turn OFF CTAA's anti-shimmering while the camera is moving
                }
                ctaaMoving = true; //Camera is currently moving - will be checked if camera stops moving.
            }
            else
            { // Camera STOPPED MOVING
                if (ctaaMoving)
                {
                    camtaa.AntiShimmerMode = true; // Turn ON CTAA's anti-shimmering
                    ctaaMoving = false;
                }
                else if (camtaa.AntiShimmerMode == true)
                {
                    // shut off useless anti-shimmering
                    camtaa.AntiShimmerMode = false;
                }
            }
        }
        oldCamPos = mainCamGameObject.transform.position;
    }

    /// <summary>Ensures the CTAA anti-shimmering effect is recalculated with the next frame.</summary>
    public void ForceCTAARefresh()
    {
        // Infinity never equals a real camera position, so the next AdjustCTAAWhileMoving call
        // takes the moving branch and sets ctaaMoving again.
        this.oldCamPos.Set(float.PositiveInfinity, float.PositiveInfinity, float.PositiveInfinity); // invalidate oldCamPos so ctaaMoving will be recalculated in AdjustCTAAWhileMoving()
    }

    /// <summary>
    /// In overhead view the wheel moves the camera along its local forward axis by 10 units per
    /// wheel axis unit. Otherwise it pitches the camera about its local x axis by 10 degrees per
    /// unit. Both are skipped while video recorder mode is active.
    /// </summary>
    private void ProcessMouseWheelPitch()
    {
        float wheelSpin = Input.GetAxis("Mouse ScrollWheel");

        if (wheelSpin != 0 && !SettingsManager.Instance.VideoRecorderModeActive)
        {
            if (this.isOverheadViewActive)
            {
                this.gameObject.transform.Translate(new Vector3(0f, 0, WHEEL_TO_PITCH_FACTOR * wheelSpin));
            }
            else
            {
                this.gameObject.transform.Rotate(Vector3.right, WHEEL_TO_PITCH_FACTOR * wheelSpin);
            }
        }
    }

    /// <summary>
    /// In overhead view, the offset since the last frame is treated as a drag of the ground under
    /// the screen center. Otherwise the offset from the click point works like a joystick: it is
    /// not reset, so holding the mouse still away from the click keeps the camera moving.
    /// </summary>
    private void ProcessCameraMovement() //Called every frame while the camera is Moving i.e. interactionState == InteractionState.Moving
    {

        Vector3 currentMousePosition = Input.mousePosition;
        if (this.isOverheadViewActive)
        {
            Vector3 mouseDelta = currentMousePosition - startMousePosition;
            if (mouseDelta.sqrMagnitude > 0.0f)
            {
                Cursor.SetCursor(DragCursor, new Vector2(0.0f, 0.0f), CursorMode.Auto);
                // The center plus the mouse offset and the center itself are both projected onto
                // the y = 0 plane. Moving the camera by their difference keeps the ground point
                // under the cursor following the mouse.
                Vector3 rayCastPixel = new Vector3(Screen.width / 2 + mouseDelta.x, Screen.height / 2 + mouseDelta.y, 0f);
                Vector3 orignRayPixel = new Vector3(Screen.width / 2, Screen.height / 2, 0f);
                Vector3 mousePos = getGroundPlaneIntersectionFromMouseRay(rayCastPixel);
                Vector3 movementVec = getGroundPlaneIntersectionFromMouseRay(orignRayPixel) - mousePos;
                Debug.Log("rayCastPixel =\t" + rayCastPixel + "\tmovementVec = \t" + movementVec);
                // This moves the main camera returned by ClientChooser, not necessarily this
                // GameObject.
                ClientChooser.getMainCamera().transform.position += movementVec;
                // Resetting the start point makes each frame apply only the new mouse movement.
                startMousePosition = currentMousePosition;
                this.CameraInteracted = true;
            }
            else
            {
                Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto);
            }
        }
        else
        {
            Vector3 mouseDelta = currentMousePosition - startMousePosition;
            if (mouseDelta.x != 0.0f || mouseDelta.y != 0.0f || mouseDelta.z != 0.0f)
            {
                this.mouseHasChangedSinceStartClick = true;
            }

            /////////////////////remove center of screen navigation zone
            float deltaZ = 1;
            float deltaX = 1;
            // Vertical offset drives speed and horizontal offset drives yaw. For offset (150, -80)
            // with velocity 5: deltaZ = 60 * 5 / 200 = 1.5 and deltaX = 0.5 * 130 / 100 = 0.65,
            // which stays under MAX_ROTATION.
            deltaZ = Math.Max(0, ((Math.Abs(mouseDelta.y) - MOUSE_NO_MOVEMENT_ZONE)));
            deltaZ = this.cameraVelocity * deltaZ / MOUSE_TO_VELOCITY_FACTOR;
            deltaX = Math.Max(0, ((Math.Abs(mouseDelta.x) - MOUSE_NO_MOVEMENT_ZONE)));
            deltaX = ROTATION_MULTIPLIER * deltaX / MOUSE_TO_ROTATION_FACTOR;
            deltaX = Mathf.Min(deltaX, MAX_ROTATION);

            //Normalizing the mouseDelta with the magnitude provided to Math.Max above linearized the mouse acceleration
            mouseDelta.Normalize();

            // deltaX and deltaZ are never negative, so the signs come from the normalized offset.
            // In the example above, (0.88, -0.47) gives rotation 0.57 degrees and magnitude -0.71,
            // which selects SouthEastCursor.
            float rotation = mouseDelta.x * deltaX;
            float magnitude = mouseDelta.y * deltaZ;

            // Each non-zero sign combination matches exactly one of the eight cursor tests below.
            // The hotspot is 15 px to the right of the image's top-left corner.
            if (rotation != 0 || magnitude != 0)
            {  //if there IS movement
                if (rotation == 0 && magnitude > 0)
                {
                    Cursor.SetCursor(NorthCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation == 0 && magnitude < 0)
                {
                    Cursor.SetCursor(SouthCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation > 0 && magnitude == 0)
                {
                    Cursor.SetCursor(EastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation < 0 && magnitude == 0)
                {
                    Cursor.SetCursor(WestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation > 0 && magnitude > 0)
                {
                    Cursor.SetCursor(NorthEastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation < 0 && magnitude > 0)
                {
                    Cursor.SetCursor(NorthWestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation > 0 && magnitude < 0)
                {
                    Cursor.SetCursor(SouthEastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                if (rotation < 0 && magnitude < 0)
                {
                    Cursor.SetCursor(SouthWestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
                }

                this.CameraInteracted = true;

                Vector3 forward = new Vector3(this.gameObject.transform.forward.x, this.gameObject.transform.forward.y, this.gameObject.transform.forward.z);

                // Shows the mouse-derived speed deltaZ rather than cameraVelocity. The End methods
                // later restore the cameraVelocity display.
                this.UpdateSpeedText(deltaZ);

                // Only translation is scaled by deltaTime, while the yaw below is applied in
                // degrees per frame.
                magnitude *= Time.deltaTime;
                forward *= magnitude;

                Vector3 currentPosition = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);

                // Only the x and z parts of forward are used, so height never changes. A pitched
                // camera moves horizontally more slowly, because its forward vector's horizontal
                // part is shorter.
                this.gameObject.transform.position = new Vector3(currentPosition.x + forward.x, currentPosition.y, currentPosition.z + forward.z);

                this.gameObject.transform.Rotate(Vector3.up, rotation);

                lastMouseMoveTime = Time.time;

            }
            else
            { //if there is NO movement
                Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto); // Set the cursor to the original one

            }
        }
    }

    /// <summary>
    /// Casts a ray from the main camera through the given screen pixel onto the world plane y = 0.
    /// When the ray is parallel to the plane or points away from it, Vector3.zero is returned.
    /// </summary>
    private Vector3 getGroundPlaneIntersectionFromMouseRay(Vector3 currentMousePosition)
    {
        Ray ray = ClientChooser.getMainCamera().GetComponent<Camera>().ScreenPointToRay(currentMousePosition);
        Plane groundPlane = new Plane(Vector3.up, Vector3.zero);
        float rayDistance = 0;
        if (groundPlane.Raycast(ray, out rayDistance))
        {
            return ray.GetPoint(rayDistance);
        }
        return Vector3.zero;
    }

    /// <summary>
    /// Signed offsets beyond the dead zone move the camera up or down in world y and sideways along
    /// its flattened right vector. For offset (100, 0) with velocity 5: deltaX = 80 * 5 / 200 = 2,
    /// deltaOverall = 2, and 2 * 0.025 = 0.05 units per frame.
    /// </summary>
    private void ProcessCameraPanning() //Called every frame while the camera is Panning i.e. interactionState == InteractionState.Panning
    {

        Vector3 mouseDelta = Input.mousePosition - startMousePosition;
        if (mouseDelta.x != 0 || mouseDelta.y != 0 || mouseDelta.z != 0)
        {
            this.mouseHasChangedSinceStartClick = true;
        }

        /////////////////////remove center of screen navigation zone
        float deltaX = Math.Max(0, (Math.Abs(mouseDelta.x) - MOUSE_NO_MOVEMENT_ZONE)) * Math.Sign(mouseDelta.x);
        float deltaY = Math.Max(0, (Math.Abs(mouseDelta.y) - MOUSE_NO_MOVEMENT_ZONE)) * Math.Sign(mouseDelta.y);

        deltaX = this.cameraVelocity * deltaX / MOUSE_TO_VELOCITY_FACTOR;
        deltaY = this.cameraVelocity * deltaY / MOUSE_TO_VELOCITY_FACTOR;

        // Taken before PANNING_VELOCITY_FACTOR is applied. It is used both for the movement
        // threshold and for the speed display.
        double deltaOverall = Math.Sqrt((deltaX * deltaX) + (deltaY * deltaY));

        deltaX *= PANNING_VELOCITY_FACTOR;
        deltaX = Mathf.Min(deltaX, MAX_PANNING_VELOCITY);

        deltaY *= PANNING_VELOCITY_FACTOR;
        deltaY = Mathf.Min(deltaY, MAX_PANNING_VELOCITY);

        if (deltaOverall > 0.001)
        { //if there IS movement
            this.UpdateSpeedText((float)deltaOverall);

            mouseDelta.Normalize();

            // A small tolerance stands in for an exact zero test when choosing the cursor.
            if (Math.Abs(deltaX) < 0.00001 && deltaY > 0)
            {
                Cursor.SetCursor(NorthCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (Math.Abs(deltaX) < 0.00001 && deltaY < 0)
            {
                Cursor.SetCursor(SouthCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX > 0 && Math.Abs(deltaY) < 0.00001)
            {
                Cursor.SetCursor(EastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX < 0 && Math.Abs(deltaY) < 0.00001)
            {
                Cursor.SetCursor(WestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX > 0 && deltaY > 0)
            {
                Cursor.SetCursor(NorthEastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX < 0 && deltaY > 0)
            {
                Cursor.SetCursor(NorthWestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX > 0 && deltaY < 0)
            {
                Cursor.SetCursor(SouthEastCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            if (deltaX < 0 && deltaY < 0)
            {
                Cursor.SetCursor(SouthWestCursor, new Vector2(15.0f, 0.0f), CursorMode.Auto);
            }

            this.CameraInteracted = true;

            Vector3 up = Vector3.up;
            up *= deltaY;

            Vector3 currentPosition = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);

            // The vertical step is applied first, then the transform is read again for the
            // horizontal step.
            this.gameObject.transform.position = new Vector3(currentPosition.x, currentPosition.y + up.y, currentPosition.z);

            // Zeroing y and normalizing keeps sideways speed the same whatever the camera's pitch
            // or roll.
            Vector3 right = new Vector3(this.gameObject.transform.right.x, 0f, this.gameObject.transform.right.z);
            right.Normalize();
            right *= deltaX;

            currentPosition = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);

            this.gameObject.transform.position = new Vector3(currentPosition.x + right.x, currentPosition.y, currentPosition.z + right.z);

            lastMouseMoveTime = Time.time;

        }
    }

    /// <summary>
    /// Dragging is absolute: each frame places the camera at its start position plus the mouse
    /// offset, with mouse x mapped to world x and mouse y to world z, both reversed. A move of
    /// (+40, +20) px gives offsets of -1 in x and -0.5 in z.
    /// </summary>
    private void ProcessCameraDragging() //Called every frame while the camera is Dragging i.e. interactionState == InteractionState.Dragging
    {
        Vector3 currentMousePosition = Input.mousePosition;

        if (currentMousePosition != startMousePosition)
        {
            Vector3 dragOffset = (startMousePosition - currentMousePosition) * DRAGGING_SCALE_FACTOR;
            gameObject.transform.position = new Vector3(startCameraPosition.x + dragOffset.x, startCameraPosition.y, startCameraPosition.z + dragOffset.y);

            Cursor.SetCursor(DragCursor, new Vector2(0.0f, 0.0f), CursorMode.Auto);

            this.CameraInteracted = true;
            lastMouseMoveTime = Time.time;
        }
    }

    /// <summary>
    /// Orbits about the world up axis through rotationCenter at 10 degrees per second.
    /// </summary>
    private void ProcessCameraRotateAroundEntity()
    {
        this.gameObject.transform.RotateAround(this.rotationCenter, Vector3.up, ROTATE_ABOUT_ENTITY_DEGREES_PER_SECOND * Time.deltaTime);
    }

    // The camera can never fall below a threshold height above the ground plane
    private void EnsureCameraAboveGround()
    {
        // Settings.cameraHeightMinimum is a world-space y value. Only y is raised, and x and z are
        // kept.
        if (this.gameObject.transform.position.y < Settings.cameraHeightMinimum)
        {
            this.gameObject.transform.position = new Vector3(this.gameObject.transform.position.x, Settings.cameraHeightMinimum, this.gameObject.transform.position.z);
        }
    }

    /// <summary>
    /// Keyboard or axis input. The flattened forward vector and its perpendicular (z, 0, -x) keep
    /// horizontal motion level; for example, forward (0, 0, 1) gives right (1, 0, 0). Axes scale
    /// cameraVelocity * deltaTime, and rotations are 100 degrees per second per axis unit. The
    /// height clamp runs here as well as in Update.
    /// </summary>
    internal void HandleCameraMovement(float forwardAxis, float horizontalAxis, float rotationYawMagnitude, float rotationPitchMagnitude, float verticalAxis)
    {
        float distanceThisFrame = Time.deltaTime * this.cameraVelocity;

        //vector components - normal vector directions
        Vector3 forward = new Vector3(gameObject.transform.forward.x, 0, gameObject.transform.forward.z);
        forward.Normalize();
        Vector3 right = new Vector3(forward.z, 0, -forward.x);
        Vector3 up = Vector3.up * verticalAxis;
        
        gameObject.transform.position += (forward * forwardAxis + right * horizontalAxis + up) * distanceThisFrame;

        rotationYawMagnitude *= Time.deltaTime * KEYBOARD_ROTATION_FACTOR;
        rotationPitchMagnitude *= Time.deltaTime * KEYBOARD_ROTATION_FACTOR;

        this.gameObject.transform.Rotate(Vector3.up, rotationYawMagnitude);

        this.gameObject.transform.Rotate(Vector3.right, rotationPitchMagnitude);
        
        EnsureCameraAboveGround();
    }

    public void ResetView(bool animate)
    {
        // Does nothing unless the object is active in the hierarchy and
        // Settings.connectDirectlyToICE is set. Only the animated path stops playback first.
        if (gameObject.activeInHierarchy && Settings.connectDirectlyToICE)
        {
            if (animate)
            {
                StartCoroutine(stopThenDoAction(() => AnimateResetView()));
            }
            else
            {
                ResetViewInternal(false);
            }
        }
    }

    private void AnimateResetView()
    {
        ResetViewInternal(true);
    }

    /// <summary>
    /// Frames the largest x-cluster of entity renderer centers. The camera is placed at that
    /// cluster's mean x, DEFAULT_CAMERA_HEIGHT high and BACKUP_DIST before its smallest z, looking
    /// toward +z. The current field of view is kept.
    /// </summary>
    private void ResetViewInternal(bool animate)
    {
        float oldFov = CameraControl.getHorizontalFieldOfView(this.gameObject);

        float avgEntityX = 0;
        float lowestEntityZ = Single.MaxValue;
        List<Vector3> allPoints = new List<Vector3>();
        foreach (EntityComponent otherEntity in EntityManager.Instance.Entities.Values)
        {
            Renderer[] entityRenderers = otherEntity.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in entityRenderers)
            {
                Vector3 center = r.bounds.center;

                AddPointToAllPoints(allPoints, otherEntity, center);
            }
        }

        int largestClusterSize = 0;
        int largestClusterStartIndex = 0;
        int largestClusterEndIndex = 0;
        int clusterStart = 0;
        int clusterEnd = 0;
        if (allPoints.Count > 0)
        {
            // Sorts by descending x. Together with the strict > below, a tie in cluster size goes
            // to the cluster with higher x.
            allPoints.Sort((Vector3 a, Vector3 b) => { return Math.Sign(b.x - a.x); });

            for (int c = 0; c < allPoints.Count; c++)
            {
                // Short-circuit evaluation means the last index never reads c + 1. For x values
                // 100, 90, 10, 5 and 0, the gap of 80 splits them into {100, 90} and {10, 5, 0},
                // so the second cluster is chosen with a mean x of 5.
                if (c == allPoints.Count - 1 || Mathf.Abs(allPoints[c + 1].x - allPoints[c].x) > CLUSTER_DISTANCE)
                {
                    clusterEnd = c;
                    int clusterSize = clusterEnd - clusterStart + 1;
                    if (clusterSize > largestClusterSize)
                    {
                        largestClusterSize = clusterSize;
                        largestClusterStartIndex = clusterStart;
                        largestClusterEndIndex = clusterEnd;
                    }
                    clusterStart = clusterEnd + 1;
                }
            }
        }

        // largestClusterSize is greater than zero exactly when allPoints is not empty.
        if (largestClusterSize > 0) //We'll handle the rare case where allPoints.Count == 0 at the bottom
        {
            for (int j = largestClusterStartIndex; j <= largestClusterEndIndex; j++)
            {
                avgEntityX = avgEntityX + allPoints[j].x;
                if (allPoints[j].z < lowestEntityZ)
                {
                    lowestEntityZ = allPoints[j].z;
                }
            }
            avgEntityX = avgEntityX / largestClusterSize;

            if (!animate)
            {
                //based on semi-random testing and estimation: 7.5 units from entity looks good without being overwhelming 
                Vector3 cameraPosition = new Vector3(avgEntityX, DEFAULT_CAMERA_HEIGHT, lowestEntityZ - BACKUP_DIST);
                Vector3 cameraLook = new Vector3(avgEntityX, DEFAULT_CAMERA_HEIGHT, lowestEntityZ);

                CameraControl.setCameraValues(this.gameObject, cameraPosition,
                                cameraLook,
                                Vector3.up, oldFov);
            }
            else
            {
                BookmarkScene b;
                if (this.isOverheadViewActive)
                {
                    // Overhead reset puts the camera BACKUP_DIST above the nearest point, looking
                    // down at it, with world forward as the up vector.
                    b = new BookmarkScene("__reset_view", new Vector3(avgEntityX, BACKUP_DIST, lowestEntityZ), new Vector3(avgEntityX, DEFAULT_CAMERA_HEIGHT, lowestEntityZ), Vector3.forward, oldFov);
                }
                else
                {
                    b = new BookmarkScene("__reset_view", new Vector3(avgEntityX, DEFAULT_CAMERA_HEIGHT, lowestEntityZ - BACKUP_DIST), new Vector3(avgEntityX, DEFAULT_CAMERA_HEIGHT, lowestEntityZ), Vector3.up, oldFov);
                }
                CameraControl.Instance.goTo(1.0f, b, false, false, true, PathType.LINEAR_PLUS, PlayOptions.DEFAULT);
            }
        }
        else
        { //If there are literally NO entity points in the list...
            if (!animate)
            {
                // With no points, the framing falls back to the origin.
                CameraControl.setCameraValues(this.gameObject, new Vector3(0, DEFAULT_CAMERA_HEIGHT, -BACKUP_DIST), new Vector3(0, DEFAULT_CAMERA_HEIGHT, 0), Vector3.up, oldFov);
            }
            else
            {
                BookmarkScene b;
                if (this.isOverheadViewActive)
                {
                    // avgEntityX is still 0 here, so this also frames the origin.
                    b = new BookmarkScene("__reset_view", new Vector3(avgEntityX, BACKUP_DIST, 0), new Vector3(avgEntityX, 0, 0), Vector3.forward, oldFov);
                }
                else
                {
                    b = new BookmarkScene("__reset_view", new Vector3(0, DEFAULT_CAMERA_HEIGHT, -BACKUP_DIST), new Vector3(0, DEFAULT_CAMERA_HEIGHT, 0), Vector3.up, oldFov);
                }
                CameraControl.Instance.goTo(1.0f, b, false, false, true, PathType.LINEAR_PLUS, PlayOptions.DEFAULT);
            }
        }
    }

    /// <summary>
    /// Infinite coordinates exceed MAX_OPTIMAL_DISTANCE and are logged by the first test. NaN
    /// compares false there and is dropped silently by the second test. Kept points are converted
    /// into the local space of the entities root object, or of the entity's parent when there is no
    /// root.
    /// </summary>
    private static void AddPointToAllPoints(List<Vector3> allPoints, EntityComponent entity, Vector3 pt)
    {
        if (Mathf.Abs(pt.x) > MAX_OPTIMAL_DISTANCE || Mathf.Abs(pt.y) > MAX_OPTIMAL_DISTANCE || Mathf.Abs(pt.z) > MAX_OPTIMAL_DISTANCE)
        {
            Debug.Log("entity " + entity.Id + " " + entity.Class + " " + pt + " way out in space, ignored by camera when resetting view.");
        }
        else if (!(Single.IsInfinity(pt.x) || Single.IsNaN(pt.x) || Single.IsInfinity(pt.y) || Single.IsNaN(pt.y) || Single.IsInfinity(pt.z) || Single.IsNaN(pt.z)))
        {
            //z-coordinate is the depth
            //the points are calculated with respect to the ice entity root object, or the entity's parent if there is none
            if (EntityManager.Instance.getIceEntitiesRootObject() != null)
            {
                pt = EntityManager.Instance.getIceEntitiesRootObject().transform.InverseTransformPoint(pt);
            }
            else
            {
                pt = entity.transform.parent.InverseTransformPoint(pt);
            }

            allPoints.Add(pt);
        }
    }

    public void OverheadView()
    {
        // Stops running playback and rotation before the transition starts.
        StartCoroutine(stopThenDoAction(() => OverheadViewInternal()));
    }

    /// <summary>
    /// The flag is set at once, before the 0.5 s animation finishes. The target is 15 units above
    /// the current local x and z, looking straight down at y = 0, with forward as the up vector.
    /// </summary>
    public void OverheadViewInternal()
    {
        this.isOverheadViewActive = true;
        Vector3 c = new Vector3(this.transform.localPosition.x, 15.0f, this.transform.localPosition.z);
        Vector3 newLook = new Vector3(this.transform.localPosition.x, 0.0f, this.transform.localPosition.z);
        float curfov = CameraControl.getHorizontalFieldOfView(this.gameObject);

        CameraControl.Instance.goTo(0.5f, new BookmarkScene("__to_overhead", c, newLook, Vector3.forward, curfov), false, false, true, PathType.LINEAR_PLUS, PlayOptions.DEFAULT);
    }

    public void LevelView()
    {
        StartCoroutine(stopThenDoAction(() => LevelViewInternal()));
    }

    private void LevelViewInternal()
    {
        Vector3 c = new Vector3(this.transform.localPosition.x, 1.5f, this.transform.localPosition.z);
        // Moves the current heading into the parent's space so the look target sits in the same
        // space as localPosition.
        Vector3 forward = this.transform.parent.InverseTransformDirection(this.transform.forward);
        Vector3 newLook = new Vector3(this.transform.localPosition.x + forward.x, 1.5f, this.transform.localPosition.z + forward.z);
        // Coming from overhead, forward points down, so transform.up supplies the heading instead.
        if (this.isOverheadViewActive)
        {
            newLook = new Vector3(this.transform.localPosition.x + this.transform.up.x, 1.5f, this.transform.localPosition.z + this.transform.up.z);
            this.isOverheadViewActive = false;
        }
        float curfov = CameraControl.getHorizontalFieldOfView(this.gameObject);
        CameraControl.Instance.goTo(0.5f, new BookmarkScene("__to_levelview", c, newLook, Vector3.up, curfov), false, false, true, PathType.LINEAR_PLUS, PlayOptions.DEFAULT);
        //Note: since the animation needs to be synchronized, this will set the ideal camera 
        if (Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
        {
            FloatingHUDUIActions.Instance.SetIdealCamera(c, newLook);
        }
    }

    /// <summary>
    /// Clears orbiting, executes a stop command and waits 0.1 s before running the action. Because
    /// this is a coroutine on this component, deactivating the object during the wait keeps the
    /// action from running.
    /// </summary>
    private IEnumerator stopThenDoAction(Action afterStopAction)
    {
        this.RotatingAroundEntity = false;
        new PlaybackControlCommandTask(Animation.STOP_TYPE, null, null, PlayOptions.DEFAULT).Execute();
        yield return new WaitForSeconds(0.1f); // basic stop
        afterStopAction.Invoke();
    }

    public void OutputPosition()
    {
        Vector3 nodePos = this.transform.position;
        // Each coordinate is divided by INCHES_TO_METERS and z is negated. A second point 2.54
        // units ahead along forward is converted the same way, and both are sent through the
        // ShowCameraPositionCommandInvoker.
        Vector3 a = new Vector3(nodePos.x / ConversionUtilities.INCHES_TO_METERS, nodePos.y / ConversionUtilities.INCHES_TO_METERS, -nodePos.z / ConversionUtilities.INCHES_TO_METERS);
        Vector3 nodefront = this.transform.position + this.transform.forward * 2.54f;
        Vector3 b = new Vector3(nodefront.x / ConversionUtilities.INCHES_TO_METERS, nodefront.y / ConversionUtilities.INCHES_TO_METERS, -nodefront.z / ConversionUtilities.INCHES_TO_METERS);
        ((ShowCameraPositionCommandInvoker)ConnectionManager.Instance.getCommand(typeof(ShowCameraPositionCommandInvoker))).sendCameraPosition(a, b);
    }

    /// <summary>
    /// amount acts as an exponent. With amount 3 and velocity 5, 1.1^3 = 1.331 gives 6.655, and a
    /// negative amount lowers the speed.
    /// </summary>
    public void increaseCameraVelocity(float amount)
    {  // the velocity changes exponentially, since the min and max are relatively extreme
        float amountMultiplier = (float)Math.Pow(VelocityIncreasePower, amount);
        if (this.cameraVelocity * amountMultiplier < MAX_SPEED)
        {
            this.SetCameraVelocity(this.cameraVelocity * amountMultiplier);
        }
        else
        { //if cameraVelocity * amountMultiplier > MAX_SPEED
            this.SetCameraVelocity(MAX_SPEED);
        }
    }

    /// <summary>
    /// Divides by 1.1^amount. For example, amount 1 takes velocity 5 to about 4.55.
    /// </summary>
    public void decreaseCameraVelocity(float amount)
    {  // the velocity changes exponentially, since the min and max are relatively extreme
        float amountMultiplier = (float)Math.Pow(VelocityIncreasePower, amount);

        if (this.cameraVelocity / amountMultiplier > MIN_SPEED)
        {
            this.SetCameraVelocity(this.cameraVelocity / amountMultiplier);
        }
        else
        { //if cameraVelocity / amountMultiplier < MIN_SPEED
            this.SetCameraVelocity(MIN_SPEED);
        }
    }

    public bool isCameraInteracting()
    {
        return (this.interactionState != InteractionState.None);
    }

    /// <summary>
    /// Records the value in oldCameraVelocity even when no SpeedText instance exists.
    /// </summary>
    private void UpdateSpeedText(float speed)
    {
        if (this.oldCameraVelocity != speed)
        {
            if (SpeedText.Instance != null)
                SpeedText.Instance.Speed = speed;
            this.oldCameraVelocity = speed;
        }
    }

    private void UpdateSpeedText()
    {
        if (this.cameraVelocity != this.oldCameraVelocity)
        {
            if (SpeedText.Instance != null)
                SpeedText.Instance.Speed = this.cameraVelocity;
            this.oldCameraVelocity = this.cameraVelocity;
        }
    }

    public void SetCameraVelocity(float amount)
    {
        // Values at or outside the exclusive bounds are ignored. The speed display is still
        // refreshed, which puts cameraVelocity back on it after a mouse-derived value.
        if (amount > MIN_SPEED && amount < MAX_SPEED)
        {
            this.cameraVelocity = amount;
            Debug.Log("cameraVelocity = " + this.cameraVelocity);
        }

        UpdateSpeedText();
    }

    /// <summary>
    /// Snapshots the click position for ProcessCameraMovement. Any Start call replaces the current
    /// mode, even one that has not ended.
    /// </summary>
    internal void UserCameraInteractionMoveStart()
    {
        CameraInteracted = false;
        startMousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z);
        mouseHasChangedSinceStartClick = false;
        interactionState = InteractionState.Moving;
    }

    internal void UserCameraInteractionPanStart()
    {
        CameraInteracted = false;
        startMousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z);
        mouseHasChangedSinceStartClick = false;
        interactionState = InteractionState.Panning;
    }

    /// <summary>
    /// Only acts in overhead view; otherwise the state stays unchanged. It also records the camera
    /// position, because dragging is measured from it.
    /// </summary>
    internal void UserCameraInteractionDragStart()
    {
        if (this.isOverheadViewActive)
        {
            CameraInteracted = false;
            startMousePosition = new Vector3(Input.mousePosition.x, Input.mousePosition.y, Input.mousePosition.z);
            startCameraPosition = gameObject.transform.position;
            interactionState = InteractionState.Dragging;
        }
    }

    /// <summary>
    /// UpdateSpeedText brings the display back from the mouse-derived speed to cameraVelocity, and
    /// the cursor returns to the default.
    /// </summary>
    internal void UserCameraInteractionMoveEnd()
    {
        CameraInteracted = false;
        this.UpdateSpeedText();
        mouseHasChangedSinceStartClick = false;
        interactionState = InteractionState.None;
        Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto); // Reset cursor
    }

    internal void UserCameraInteractionPanEnd()
    {
        CameraInteracted = false;
        this.UpdateSpeedText();
        mouseHasChangedSinceStartClick = false;
        interactionState = InteractionState.None;
        Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto); // Reset cursor
    }

    internal void UserCameraInteractionDragEnd()
    {
        CameraInteracted = false;
        this.UpdateSpeedText();
        interactionState = InteractionState.None;
        Cursor.SetCursor(null, new Vector2(0.0f, 0.0f), CursorMode.Auto); // Reset cursor
    }



    /// <summary>
    /// Averages the world positions of the selected entities. With no selection neither
    /// rotationCenter nor the rotating flag changes.
    /// </summary>
    public void RotateAroundEntity()
    {
        //Calculate the average position (center) of all selected entities...
        if (EntityManager.Instance.GetSelectedEntities().Count > 0)
        {
            this.rotationCenter = new Vector3(0f, 0f, 0f);

            int numberOfEntities = 0;
            foreach (GameObject g in EntityManager.Instance.GetSelectedEntities())
            {
                this.rotationCenter = this.rotationCenter + g.transform.position;
                numberOfEntities++;
            }

            this.rotationCenter = this.rotationCenter / numberOfEntities;
            this.isRotatingAroundEntity = true;
        }
    }
}
