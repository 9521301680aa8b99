/*
 * Routes each frame's pointer, touch, keyboard and hand-controller input to the scene, and keeps
 * the input state that must last from one frame to the next. Update checks a different set of
 * inputs for each client type, in a fixed order. The steps are hover proximity for interactive
 * tokens, intersection tests through the interactivity manager, the measuring tool, tweaker drags
 * and camera moves through MoveCamera, hotkeys sent as commands over ConnectionManager, Oculus
 * buttons, and retried controller setup. Some steps return early, and when they do they skip
 * everything after them for that frame. The fields leftMouseDown, cancelTweaker,
 * allowMouseClickOnRelease, ActiveTweaker and cameraLockCount carry state between frames and
 * between the mouse and hotkey handlers. Awake must publish Instance, and Start must build the
 * interactivity manager and layer mask, before Update and the static helpers rely on them.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using IxvoVo.Multiplayer;
using ZENBEVIO.UI;
using AldeVan;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnigineApp.Messaging.Command.Invoker;
using IxvoVo.Tweakers;
using UnigineApp.Messaging.Command;

namespace IxvoVo
{
    /// <summary>
    /// Implements MeasuringToolManipulator and InteractivityController, so the measuring tool and
    /// the interactivity manager built in Start can ask this object for trigger and cancel input as
    /// if it were a hand controller.
    /// </summary>
    public class UserInteractionManager : MonoBehaviour, MeasuringToolManipulator, InteractivityController
    {
        public GameObject FloatingPanelCanvasPrefab = null;
        /// <summary>
        /// Assigned in Awake. Static helpers such as handleCameraLockForState reach the manager
        /// only through it, so they must not run before Awake.
        /// </summary>
        public static UserInteractionManager Instance = null;

        // Increment to prevent the camera from moving, decrement to allow it to move again.
        // Values less than zero and are treated the same as zero.

        // Single lock when semicolon is pressed.  This should be temporary
        // until we have adequate instructions or a workflow change to prevent the camera from
        // accidentally moving during a demo.  The count tells how many locks are currently held by
        // specific code.  The semicolon lock is a separate feature so that we can see who else locks
        // or unlocks the camera without completely removing the ability to lock it with semicolon.
        // Critical sections where the camera absolutely must not move should use the counter, not
        // the semicolon lock.
        private int cameraLockCount = 0;
		/// <summary>
		/// Toggled only by HandleCameraMouseInput on composite machine clients. Each toggle adds
		/// exactly one count to cameraLockCount or removes exactly one.
		/// </summary>
		private bool semicolonCameraLock = false;

		// DEBUG code
		public Texture2D[] TestTextures;

        public GameObject ManufacturingLabelPrefab = null;
        /// <summary>
        /// Horizontal distance in world units in front of the camera at which
        /// DisplayManufacturingInfo places the label.
        /// </summary>
        public float ManufacturingLabelDistance;
		/// <summary>
		/// Unity calls this when the application pauses or resumes; here it only logs the new
		/// state.
		/// </summary>
		private void OnApplicationPause(bool pauseStatus)
		{
			Debug.Log("UserInteractionManager : isPaused = " + pauseStatus);
		}
		public GameObject VRReticleUIPrefab;
		/// <summary>
		/// Pointer position sampled in HandleCameraMouseInput and passed to the active tweaker's
		/// MouseDragged in the same frame.
		/// </summary>
		Vector3 mousePosition;
		/// <summary>
		/// Start hides and deactivates the grid unless this is a normal 3D client that connects
		/// directly.
		/// </summary>
		public InfiniteGrid infiniteGrid;
        /// <summary>
        /// Update shows or hides this panel to match VideoRecorderModeActive on composite and
        /// normal 3D clients without a null check, so it must be assigned for those clients.
        /// </summary>
        public GameObject videoCapturingPanel;
        /// <summary>
        /// SetupControllers instantiates this prefab and RightHandPrefab under the controller
        /// anchors when not connecting directly, and reads HandControllerInput from the new
        /// instance, so each prefab needs that component.
        /// </summary>
        public GameObject LeftHandPrefab;
		public GameObject RightHandPrefab;
        public GameObject InteractiveButtonObjectPrefab;

		/// <summary>
		/// clicking on this particular text area
		/// I'm assuming this should appear when the user is within a certain distance of an interactive item.
		/// </summary>
		public GameObject ClickToInteractUIPrefab;
        public GameObject TeleportFXPrefab;
        /// <summary>
        /// Created on first request by getClickToInteractUIObject and reused afterwards.
        /// </summary>
        GameObject ClickToInteractUIObject = null;
		/// <summary>
		/// Null until SetupControllers or setLeftController assigns it, which is why almost every
		/// hand method checks for null first.
		/// </summary>
		private HandControllerInput leftController = null;
		private HandControllerInput rightController = null;
		/// <summary>
		/// Avatar hand objects found by name under riftAvatar; they are separate from the
		/// controller components.
		/// </summary>
		internal GameObject leftHand = null;
		internal GameObject rightHand = null;

		/// <summary>
		/// Raised and lowered by OnDeviceConnected; AreControllersConnected needs it to reach at
		/// least 2 for SteamVR clients.
		/// </summary>
		int connectedSteamVRControllerCount = 0;
		/// <summary>
		/// Update keeps calling SetupControllers every frame while this is false.
		/// </summary>
		public bool controllersAreSetup = false;
        /// <summary>
        /// The single label currently shown; DisplayManufacturingInfo destroys the previous one
        /// before creating another.
        /// </summary>
        GameObject manufacturingLabel = null;
        /// <summary>
        /// Holds the previous frame's result, so HandleZENBEVIOInput reacts only on the frame the
        /// pointer crosses the viewport edge.
        /// </summary>
        bool mouseInWindow = false;
        /// <summary>
        /// Set on a left press outside the UI while movement is allowed, and cleared on left
        /// release or when a pending tweaker cancel takes effect. While it is true, the hover
        /// raycast does not replace ActiveTweaker, and the tweaker keeps receiving drag updates.
        /// </summary>
        bool leftMouseDown = false;
        /// <summary>
        /// Sampled when the left or right button goes down, so a release only counts as a click if
        /// input processing was allowed at the moment of the press.
        /// </summary>
        bool allowMouseClickOnRelease = false;
        /// <summary>
        /// A request flag set during mouse or hotkey handling. Update reads and clears it near the
        /// start of the next frame, before the mouse is handled again.
        /// </summary>
        bool cancelTweaker = false;
        /// <summary>
        /// Tweaker hover and drag raycasts only hit colliders on these layers.
        /// </summary>
        public LayerMask tweakersLayerMask;

        /// <summary>
        /// Built in Start only for NORMAL_3D clients and null otherwise; each use checks for null.
        /// </summary>
        private HandControllerInput.InteractivityManager interactivityManager;

        /// <summary>
        /// Example: two LockCameraMovement calls and one UnlockCameraMovement leave the count at 1,
        /// so this stays false even in a movable UI state.
        /// </summary>
        public bool AllowUserCameraMovement
        {
            get { return cameraLockCount == 0 && ApplicationUIState.inMoveableCameraState(); }
        }


		/// <summary>
		/// Creates the prompt on first call and caches it. For windowed AR clients it replaces the
		/// text of the first Text component in the prompt's hierarchy. Unity's == null is also true
		/// for a destroyed object, so a destroyed prompt is created again.
		/// </summary>
		internal GameObject getClickToInteractUIObject()
		{
			if (ClickToInteractUIObject == null)
			{
				ClickToInteractUIObject = Instantiate(ClickToInteractUIPrefab);
				if (ClientChooser.isWindowedARClient())
				{
					ClickToInteractUIObject.GetComponentInChildren<Text>().text = "Tap to Interact";
				}

			}
			return ClickToInteractUIObject;

		}



		/// <summary>
		/// Only a controller whose isDominantHand returns true changes state, and a controller that
		/// is not set yet is skipped.
		/// </summary>
		internal void setDominantHandState(HandControllerInput.HandAnimationState state)
		{
			if (rightController != null && rightController.isDominantHand())
			{
				rightController.GoToHandAnimationState(state);
			}
			if (leftController != null && leftController.isDominantHand())
			{
				leftController.GoToHandAnimationState(state); ;
			}
		}

		/// <summary>
		/// Forwards to both controllers without the isDominantHand check that setDominantHandState
		/// makes.
		/// </summary>
		internal void setDominantHandNeutral()
		{
			if (rightController != null)
			{
				rightController.setDominantHandNeutral();
			}
			if (leftController != null)
			{
				leftController.setDominantHandNeutral();
			}
		}

		internal void setDominantHandPointing()
		{
			if (rightController != null)
			{
				rightController.setDominantHandPointing();
			}
			if (leftController != null)
			{
				leftController.setDominantHandPointing();
			}
		}


		/// <summary>
		/// Stores the controller and looks up the matching avatar hand at once, so riftAvatar must
		/// exist by the time this is called.
		/// </summary>
		internal void setRightController(HandControllerInput hci)
		{
			rightController = hci;
			FindRightHand();
		}

		/// <summary>
		/// riftAvatar must have a direct child named hand_right. Transform.Find returns null
		/// otherwise, and reading gameObject from null throws.
		/// </summary>
		void FindRightHand()
		{
			GameObject holder = ClientChooser.instance.riftAvatar;
			Transform child = holder.transform.Find("hand_right");
			rightHand = child.gameObject;
		}

		/// <summary>
		/// Looks the hand up first if it was never found, then only deactivates it; the controller
		/// reference is left as it is.
		/// </summary>
		internal void HideRightHand()
		{
			if (rightHand == null)
			{
				FindRightHand();
			}
			if (rightHand != null)
			{
				rightHand.SetActive(false);
			}
		}

		/// <summary>
		/// Same as setRightController, but for the left side and the hand_left child.
		/// </summary>
		internal void setLeftController(HandControllerInput hci)
		{
			leftController = hci;
			FindLeftHand();
		}

		void FindLeftHand()
		{
			GameObject holder = ClientChooser.instance.riftAvatar;
			Transform child = holder.transform.Find("hand_left");
			leftHand = child.gameObject;
		}

		/// <summary>
		/// Left-hand counterpart of HideRightHand.
		/// </summary>
		internal void HideLeftHand()
		{
			if (leftHand == null)
			{
				FindLeftHand();
			}
			if (leftHand != null)
			{
				leftHand.SetActive(false);
			}
		}

		/// <summary>
		/// The tweaker under the pointer or being dragged. Hover raycasts set it, and it is cleared
		/// on left release, by a cancel, or when the pointer leaves every tweaker layer while no
		/// left drag is held.
		/// </summary>
		public TweakerToolSet ActiveTweaker { get; set; }

		/// <summary>
		/// Unity runs Awake before any Start or Update, so Instance is set before other components'
		/// Start methods use it.
		/// </summary>
		void Awake()
		{
			UserInteractionManager.Instance = this;
		}

		GameObject rightTouchedObject = null;
		/// <summary>
		/// Each non-null assignment appends the object's EntityComponent Id, so assigning the same
		/// object twice records it twice. The object must carry an EntityComponent; otherwise
		/// GetComponent returns null and reading Id throws.
		/// </summary>
		public GameObject RightTouchedObject
		{
			set
			{
				rightTouchedObject = value;
				if (value != null)
					draggedObjectsHistory.Add(rightTouchedObject.GetComponent<EntityComponent>().Id);
			}
			get { return rightTouchedObject; }
		}
		/// <summary>
		/// Unlike RightTouchedObject, assigning this records no history.
		/// </summary>
		public GameObject LeftTouchedObject { get; set; }

		/// <summary>
		/// Returns the live list rather than a copy, so callers see later additions and any change
		/// they make affects the manager.
		/// </summary>
		public List<long> DraggedObjectHistory
		{
			get { return draggedObjectsHistory; }
		}

		// Use this for initialization
		void Start()
		{
			// The grid stays active only when connecting directly as a NORMAL_3D client.
			if (!Settings.connectDirectlyToICE || ClientChooser.GetClientType() != ClientChooser.ClientType.NORMAL_3D)
			{
				if (infiniteGrid != null)
				{
					infiniteGrid.SetGridVisible(false);
					infiniteGrid.gameObject.SetActive(false);
				}
			}

			if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
			{
				// Only token intersections are enabled for this manager; IOB intersection is
				// switched off.
				interactivityManager = new HandControllerInput.InteractivityManager(this, false);
				interactivityManager.allowIntersectIOB = false;
				interactivityManager.allowIntersectToken = true;
			}

			// Capture all events, but ignore 'Ignore Raycast' and chaperone tiles
			DefaultLayerMask = ~(1 << chaperoneLayer) & ~(1 << 2);

			// Registers OnDeviceConnected so SteamVR connect and disconnect events keep
			// connectedSteamVRControllerCount current.
			SteamVR_Events.DeviceConnected.Listen(OnDeviceConnected);

			// Each texture index maps to one swatch in order. Any count other than 11 logs a
			// warning and leaves TestMaterials null.
			if (TestTextures.Length == 11)
			{
				TestMaterials = new FinishSwatchInfo[11];
				TestMaterials[0] = new FinishSwatchInfo("PAINT", "CHROMACOAT", "TANGO", TestTextures[0], new Color(0.7f, 0.5f, 0.22f));
				TestMaterials[1] = new FinishSwatchInfo("PAINT", "CHROMACOAT", "HOT", TestTextures[1], new Color(0.54f, 0.13f, 0.12f));
				TestMaterials[2] = new FinishSwatchInfo("PAINT", "CHROMACOAT", "MALACITE", TestTextures[2], new Color(0.2f, 0.27f, 0.27f));
				TestMaterials[3] = new FinishSwatchInfo("PAINT", "CHROMACOAT", "COOL", TestTextures[3], new Color(0.26f, 0.32f, 0.52f));
				TestMaterials[4] = new FinishSwatchInfo("PAINT", "CHROMACOAT", "MOODY BLUE", TestTextures[4], new Color(0.13f, 0.2f, 0.32f));

				TestMaterials[5] = new FinishSwatchInfo("GLASS", "BACK-PAINTED", "SHAKE IT", TestTextures[5], new Color(0.47f, 0.6f, 0.44f));
				TestMaterials[6] = new FinishSwatchInfo("GLASS", "BACK-PAINTED", "STAR WHITE", TestTextures[6], new Color(0.99f, 0.99f, 0.99f));

				TestMaterials[7] = new FinishSwatchInfo("VENEER", "", "DEER WALNUT", TestTextures[7], Color.white);
				TestMaterials[8] = new FinishSwatchInfo("VENEER", "", "FOX CHERRY", TestTextures[8], Color.white);

				TestMaterials[9] = new FinishSwatchInfo("TILE", "CERAMIC", "EGGSHELL", TestTextures[9], Color.white);
				TestMaterials[10] = new FinishSwatchInfo("TILE", "CERAMIC", "HEATHER", TestTextures[10], Color.white);
			}
			else
			{
				Debug.LogWarning("Need 11 textures in UserInteractionManager, or need to adjust Start() method");
			}
		}

		/// <summary>
		/// Filled by addToFinishMenu, which locks on this list while changing it.
		/// </summary>
		public List<FinishSwatchInfo> IceFinishMaterials = new List<FinishSwatchInfo>();
        private List<long> draggedObjectsHistory = new List<long>();

		// Update is called once per frame
		void Update()
		{
			// The camera is fetched before the visibility check, so getMainCamera must already
			// return a camera even while the window is hidden.
			Camera mainCamera = ClientChooser.getMainCamera().GetComponent<Camera>();

			// While the window is hidden, the whole frame is skipped, including controller setup
			// and the performance options flags.
			if (!ApplicationStateManager.Instance.IsWindowVisible())
				return;

			#region Mouse Hover
			if (Settings.AllowInteractivity)
            {
                if (ClientChooser.isWindowedARClient() || ClientChooser.isWindowedClient())
                {
                    // Iterates the registry while holding a lock on its dictionary, and updates
                    // each token's nearMouse flag inside that lock.
                    lock (InteractiveObjectRegistry.interactiveObjects)
                    {
                        Vector3 pointerPos;
                        // Windowed clients use the mouse; AR clients use the screen centre, so a
                        // 1920x1080 resolution gives the point (960, 540).
                        if (ClientChooser.isWindowedClient())
                            pointerPos = Input.mousePosition;
                        else
                            pointerPos = new Vector3(Screen.currentResolution.width / 2, Screen.currentResolution.height / 2, 0); 

                        Camera cameraWithMouse = ClientChooser.getMainCamera().GetComponent<Camera>();
                        foreach (InteractiveObject io in InteractiveObjectRegistry.interactiveObjects.Values)
                        {
                            InteractiveToken it = io.interactive.interactiveToken;
                            // Each token is rechecked after a random delay of up to 0.5 s, which
                            // spreads the projection work over frames.
                            if (it != null && Time.time > it.checkMouseTime)
                            {
                                it.checkMouseTime = Time.time + UnityEngine.Random.value * 0.5f;
                                Vector3 screenPt = cameraWithMouse.WorldToScreenPoint(it.gameObject.transform.position);
                                // WorldToScreenPoint puts depth in z, so z is zeroed to measure
                                // only the on-screen pixel distance.
                                screenPt.z = 0;
                                Vector3 diff = screenPt - pointerPos;
                                // The two thresholds give hysteresis. A token becomes near under
                                // 100 px and stops being near only beyond 130 px, so a token at
                                // 115 px keeps whichever state it had.
                                const int IS_NEAR_EXIT_THRESHOLD = 130;
                                const int IS_NEAR_ENTER_THRESHOLD = 100;
                                if (it.nearMouse)
                                {
                                    if (diff.magnitude > IS_NEAR_EXIT_THRESHOLD)
                                        it.nearMouse = false;
                                }
                                else
                                {
                                    if (diff.magnitude < IS_NEAR_ENTER_THRESHOLD)
                                        it.nearMouse = true;
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            // Set through ref by handleIntersectingInteractiveObjects. When it is true,
            // HandleCameraMouseInput is skipped and HandleZENBEVIOInput gets false for
            // allowFloatingMenu.
            bool allowRetroReflectiveManipulation = false;
			if (ClientChooser.isWindowedARClient())
			{
				if (HandControllerInput.interactionMode == HandControllerInput.InteractionMode.NormalMode ||
				 HandControllerInput.interactionMode == HandControllerInput.InteractionMode.MeasuringTool)
				{

					// Check to see if we intersect any object in the normal way or using retroreflective tokens
					if (interactivityManager != null)
					{
						Ray ray;

                        // The first touch aims the ray; with no touches, the ray runs straight out
                        // from the camera.
                        if (Input.touchCount > 0)
                            ray = mainCamera.ScreenPointToRay(Input.touches[0].position);
                        else
                        {
                            // If came from HMD, don't have a mouse or touches.  Project a ray forward instead
                            ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
                        }

						// Returning here ends the frame early and skips camera, hotkey, Oculus,
						// controller setup and performance options handling.
						if (interactivityManager.handleIntersectingInteractiveObjects(true, ray, ref allowRetroReflectiveManipulation))
						{
							// We hit something, don't
							return;
						}
					}
				}

                if (HandControllerInput.interactionMode == HandControllerInput.InteractionMode.MeasuringTool)
				{
                    // A lifted finger only counts 0.5 s after measuringToolStartTime and while
                    // ignoreTouchOnOtherUI is false. Setting that flag afterwards stops later
                    // touch releases from counting again.
                    bool fingerLifted = false;
                    // on a touch, don't create impossibly short measuring tools
                    if (!MobileUIRootActions.Instance.ignoreTouchOnOtherUI && Input.touchCount > 0 && Time.time > MeasuringToolManager.Instance.measuringToolStartTime + 0.5f)
						fingerLifted = (Input.touches[0].phase == TouchPhase.Ended);
					if (fingerLifted)
					{
						MobileUIRootActions.Instance.ignoreTouchOnOtherUI = true;
					}

					// The measuring ray always follows the camera's forward direction, not the
					// touch point.
					Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
					MeasuringToolManager.Instance.handleMeasuringTool(true, ray, fingerLifted, this);
				}
			
			}

            bool canStartMovement = true;
			bool allowFloatingMenu = true;

            // allowFloatingMenu is computed again only for directly connected NORMAL_3D clients;
            // every other client keeps true.
            if ( ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D && Settings.connectDirectlyToICE)
			{
                allowFloatingMenu = ZENBEVIO.UI.DesktopUI.Instance.IsInputProcessingAllowed();

                // Pressing Escape stops rotating around an entity, otherwise it deselects.
                if (Input.GetKeyUp(KeyCode.Escape))
				{
                    if (MoveCamera.Instance.RotatingAroundEntity)
                    {
                        MoveCamera.Instance.RotatingAroundEntity = false;
                    }
                    else
                    {
                        Deselect();
                    }
				}
			}

			// Cancel was requested and we cancelled the Tweaker, alert the floating menu that hovering will soon be allowed,
			// but not until we leave the interaction we are in right now (tweaker manipulation).
			if (cancelTweaker)
            {
                // The button state is released and a deselect is sent only if a tweaker is still
                // active; the flag is cleared either way.
                if (ActiveTweaker != null)
                {
                    ActiveTweaker = null;
                    leftMouseDown = false;
                    Deselect();
                }
                cancelTweaker = false;
			}

			ClientChooser.ClientType clientType = ClientChooser.GetClientType();

			if (clientType == ClientChooser.ClientType.COMPOSITE_MACHINE || clientType == ClientChooser.ClientType.NORMAL_3D)
			{
				#region Video Capture Mode
				if (SettingsManager.Instance.VideoRecorderModeActive)
				{
					// SetActive is called only when the panel's state differs from the setting.
					if (videoCapturingPanel.activeSelf == false)
					{
						videoCapturingPanel.SetActive(true);
					}
				}
				else if (videoCapturingPanel.activeSelf == true)
				{
					videoCapturingPanel.SetActive(false);
				}
				#endregion

				// While the camera is being manipulated, intersection and measuring tool handling
				// are both skipped.
				if (!MoveCamera.Instance.CameraInteracted)
				{
					if (HandControllerInput.interactionMode == HandControllerInput.InteractionMode.NormalMode ||
				 HandControllerInput.interactionMode == HandControllerInput.InteractionMode.MeasuringTool)
					{

						// Desktop intersections use the mouse ray; a hit again ends the frame.
						Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);

						// Check to see if we intersect any object in the normal way or using retroreflective tokens
						if (interactivityManager != null && interactivityManager.handleIntersectingInteractiveObjects(true, ray, ref allowRetroReflectiveManipulation))
						{
							// We hit something, don't
							return;
						}
					}

					// Adding timing to not allow measuring tools on mouse up that is part of a straight mouse camera move.
					if ( !MoveCamera.Instance.mouseHasChangedSinceStartClick && Time.time > (ApplicationUIState.timeAtStateChange + 0.5f))
					{
						// The ray follows the pointer every frame, and a left mouse release this
						// frame is passed as the finishing flag; nothing happens while the pointer
						// is over UI.
						if (HandControllerInput.interactionMode == HandControllerInput.InteractionMode.MeasuringTool && !UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
						{
							Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
							MeasuringToolManager.Instance.handleMeasuringTool(true, ray, Input.GetMouseButtonUp(0), this);
						}
					}
				}

				// With retroreflective manipulation active, canStartMovement stays true, and mouse
				// camera and tweaker handling is skipped for this frame.
				if (!allowRetroReflectiveManipulation)
				{
					// allowFloatingMenu is passed as the canStartMovement parameter. The
					// processMouseInput flag returned is stored in canStartMovement.
					canStartMovement = HandleCameraMouseInput(allowFloatingMenu);
				}
				// Keyboard movement runs for these clients even when mouse handling was skipped
				// above.
				HandleCameraKeyboardMovement();

			}

			if (clientType == ClientChooser.ClientType.NORMAL_3D && Settings.connectDirectlyToICE)
			{
                // canStartMovement fills the processMouseInput parameter, and the negated
                // retroreflective flag fills allowFloatingMenu.
                HandleZENBEVIOInput(canStartMovement, !allowRetroReflectiveManipulation);
            }

			if (ClientChooser.isOculusClient())
			{

				// Raycasts along the camera's forward direction and clicks the first
				// IPointerClickHandler on the hit object, or on its children if the object has
				// none. The PointerEventData is new and carries no position.
				if (OVRInput.GetUp(OVRInput.Button.Start))
				{
					Ray ray = new Ray(mainCamera.transform.position, mainCamera.transform.forward);
					RaycastHit rh;
					if (Physics.Raycast(ray, out rh))
					{
						IPointerClickHandler iPCH = rh.collider.gameObject.GetComponent<IPointerClickHandler>();
						if (iPCH == null)
							iPCH = rh.collider.gameObject.GetComponentInChildren<IPointerClickHandler>();
						if (iPCH != null)
						{
							PointerEventData pe = new PointerEventData(EventSystem.current);
							iPCH.OnPointerClick(pe);
						}
					}
				}
				else if ( HMDUIManager.Instance != null && ApplicationUIState.getState() == UIState.Running && OVRInput.GetUp(OVRInput.Button.DpadUp))
				{
					// DpadUp opens the running menu when connected, and otherwise returns to
					// discovery; it only applies while HMDUIManager exists and the state is
					// Running.
					if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
						ApplicationUIState.setUIState(UIState.RunningWithMenu);
					else
						ApplicationUIState.setUIState(UIState.Discovery);
                }
				
				// Left - DPAD -> Previous possible tag stage
				// Right - DPAD -> Next possible tag stage
				int dpadDir = 0;
				// Left is checked first, so if both directions are released in the same frame the
				// stage moves back by one.
				if (OVRInput.GetUp(OVRInput.Button.DpadLeft))
				{
					Debug.Log("clicked Left" + " DPAD ");
					dpadDir = -1;
				}
				else if (OVRInput.GetUp(OVRInput.Button.DpadRight))
				{
					Debug.Log("clicked Right" + " DPAD ");
					dpadDir = 1;
				}
				
				if ( dpadDir != 0)
				{
					EntityManager.Instance.goToNextStage(dpadDir, Settings.isHost);		// Passing in bool
				}
			}

			#region Controller Setup
			// Polled every frame until SetupControllers succeeds.
			if (!controllersAreSetup)
			{
				SetupControllers();
			}
			#endregion

			#region Perforamance Options UI Handling
			if (SceneAnalyzer.showPerformanceOptimizationOptions == true)
			{
				// Each flag is cleared before the UI is shown, so a request is handled once. A
				// show request in the same frame as a hide request takes priority, and the hide
				// flag stays set for a later frame.
				SceneAnalyzer.showPerformanceOptimizationOptions = false;

				if (ClientChooser.isWindowedClient())
				{
					DesktopUI.Instance.PerformanceOptionsUI.Show();
				}
				else if (ClientChooser.isHMD())
				{
					HMDUIManager.Instance.PerformanceOptionsUI.Show();
				}
				else if (ClientChooser.isWindowedARClient())
				{
					MobileUIRootActions.Instance.PerformanceOptionsUI.Show();
				}
			}
			else if (SceneAnalyzer.hidePerformanceOptimizationOptionsIfNotOpened == true)
			{
				SceneAnalyzer.hidePerformanceOptimizationOptionsIfNotOpened = false;

				if (ClientChooser.isWindowedClient())
				{
					DesktopUI.Instance.PerformanceOptionsUI.HideIfClosed();
				}
				else if (ClientChooser.isHMD())
				{
					HMDUIManager.Instance.PerformanceOptionsUI.HideIfClosed();
				}
				else if (ClientChooser.isWindowedARClient())
				{
					MobileUIRootActions.Instance.PerformanceOptionsUI.HideIfClosed();
				}
			}
			#endregion
		}

		/// <summary>
		/// Does nothing until AreControllersConnected returns true and both anchors are found by
		/// name, so Update retries it every frame. Anchor names exist only for SteamVR and Oculus
		/// clients.
		/// </summary>
		public void SetupControllers()
		{
			if (!controllersAreSetup)
			{
				if ( AreControllersConnected())
				{
					string leftTag = "";
					string rightTag = "";
					if ( ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
                    {
                        leftTag = "Controller (left)";
                        rightTag = "Controller (right)";
                    }
					else if ( ClientChooser.isOculusClient())
                    {
                        leftTag = "LeftHandAnchor";
                        rightTag = "RightHandAnchor";
                    }
                        

					GameObject leftAnchorObject = GameObject.Find(leftTag);		// Just name
					GameObject rightAnchorObject = GameObject.Find(rightTag);		// Just name
					if (leftAnchorObject != null && rightAnchorObject != null)
					{

						// Directly connected clients add a new HandControllerInput to the anchors.
						// Otherwise the existing anchor children are deactivated first, so the
						// loops cannot turn off the hand prefabs instantiated next.
						bool isRicochetMode = !Settings.connectDirectlyToICE;
						if ( !isRicochetMode)
						{
							leftController = leftAnchorObject.AddComponent<HandControllerInput>();
							rightController = rightAnchorObject.AddComponent<HandControllerInput>();
						} else
						{
							// Turn off our other controller models before turning on ours
							foreach (Transform t in leftAnchorObject.transform)
							{
								t.gameObject.SetActive(false);
							}
							foreach (Transform t in rightAnchorObject.transform)
							{
								t.gameObject.SetActive(false);
							}

							// These locals hide the leftHand and rightHand fields, which this
							// method leaves unchanged.
							GameObject leftHand = GameObject.Instantiate(LeftHandPrefab, leftAnchorObject.transform);
							GameObject rightHand = GameObject.Instantiate(RightHandPrefab, rightAnchorObject.transform);
							leftController = leftHand.GetComponent<HandControllerInput>();
							rightController = rightHand.GetComponent<HandControllerInput>();

						}

						// Each controller is linked to the other before the setup flag is raised.
						leftController.OtherController = rightController;
						rightController.OtherController = leftController;
						controllersAreSetup = true;
					}
				}
			}
		}

		public void LockCameraMovement()
		{
			cameraLockCount++;
		}

		public void UnlockCameraMovement()
		{
			// Clamped at zero, so an unlock with no lock held leaves the count at 0 and a later
			// lock still takes effect.
			cameraLockCount = Mathf.Max(0, cameraLockCount - 1);
		}

		/// <summary>
		/// Returns whether a mouse release this frame may still count as a click. It returns false
		/// in video recorder mode, after a tweaker drag and after a camera move. The parameter only
		/// decides whether a press may start a camera move.
		/// </summary>
		private bool HandleCameraMouseInput(bool canStartMovement)
		{
			bool processMouseInput = false;
			if (!SettingsManager.Instance.VideoRecorderModeActive)
			{
                processMouseInput = true;

				// Tell the camera to lock or unlock according to currently pressed button.
				if (ClientChooser.GetClientType() == ClientChooser.ClientType.COMPOSITE_MACHINE && InputUtilities.KeyPressed(KeyCode.Semicolon))
				{
					semicolonCameraLock = !semicolonCameraLock;
                    if (semicolonCameraLock)
                    {
						LockCameraMovement();
					}
                    else
                    {
                        UnlockCameraMovement();
                    }
				}

				Ray ray = ClientChooser.getMainCamera().GetComponent<Camera>().ScreenPointToRay(Input.mousePosition);
				mousePosition = Input.mousePosition;


				// Only one speed key is honoured per frame: minus lowers the speed by 5, plus
				// raises it by 5, F sets it to 5 and G sets it to 50.
				if (Input.GetKeyUp(KeyCode.Minus) || Input.GetKeyUp(KeyCode.Underscore) || Input.GetKeyUp(KeyCode.KeypadMinus))
				{
					MoveCamera.Instance.decreaseCameraVelocity(5f);
				}
				else if (Input.GetKeyUp(KeyCode.Equals) || Input.GetKeyUp(KeyCode.Plus) || Input.GetKeyUp(KeyCode.KeypadPlus))
				{
					MoveCamera.Instance.increaseCameraVelocity(5f);
				}
				else if (Input.GetKeyUp(KeyCode.F))
				{
					MoveCamera.Instance.SetCameraVelocity(5f);
				}
				else if (Input.GetKeyUp(KeyCode.G))
				{
					MoveCamera.Instance.SetCameraVelocity(50f);
				}

				RaycastHit hit;

				// The hover tweaker changes only while the left button is up, so a drag keeps its
				// tweaker even when the pointer leaves the handle.
				if (!leftMouseDown)
				{
					if (ActiveTweaker == null)
					{
						if (Physics.Raycast(ray, out hit, float.MaxValue, tweakersLayerMask))
						{
							// The component may sit on any ancestor of the hit collider. A drag is
							// prepared on hover if one is not already running.
							ActiveTweaker = FindTweakerToolSetInHierarchy(hit.transform);

							if (ActiveTweaker != null && !(ActiveTweaker.IsDragging()))
							{
								ActiveTweaker.InitializeDrag(hit.point, hit.transform.gameObject);
							}
						}
					}
					else
					{
						// Clears the tweaker as soon as the pointer is over no tweaker layer.
						if (!Physics.Raycast(ray, out hit, float.MaxValue, tweakersLayerMask))
						{
							ActiveTweaker = null;
						}
					}
				}

                // Allow movements in tweakers mode (user's manual manipulations).
                if (AllowUserCameraMovement || ActiveTweaker != null)
                {
                    // Checked once, so every button press in this frame uses the same over-UI
                    // answer.
                    bool isMouseOverUI = EventSystem.current.IsPointerOverGameObject();

                    // Don't start a move from the 3rd party UI.  Ideally this would be part of canStartMovement logic.
                    if (Input.GetMouseButtonDown((int)MouseButton.Left) && !isMouseOverUI)
                    {
                        leftMouseDown = true;
                        // A left press always marks the button down, but a camera move starts only
                        // with no active tweaker.
                        if (canStartMovement && ActiveTweaker == null)
                        {
                            MoveCamera.Instance.UserCameraInteractionMoveStart();
                        }
                    }

                    if (Input.GetMouseButtonUp((int)MouseButton.Left))
                    {
                        leftMouseDown = false;

                        if ( ActiveTweaker != null)
						{
                            ActiveTweaker.DragFinished(ray);
                            MoveCamera.Instance.ForceCTAARefresh();
							ActiveTweaker = null;
							// Returning false suppresses the click processing in HandleZENBEVIOInput,
							// so ending a tweaker drag or camera move is not also treated as a
							// pick or a floating-menu request.
							processMouseInput = false;		// We were manipulating via tweaker
						}

						if (MoveCamera.Instance.CameraInteracted)
                        {
                            processMouseInput = false;      // We were manipulating the camera
                            AldeVan.CameraControl.setCurrentBookmarkSpy(null);
                        }

                        // MoveEnd is called on every left release, whether or not a move had
                        // started.
                        MoveCamera.Instance.UserCameraInteractionMoveEnd();
                    }

                    // Rotate
                    if (Input.GetMouseButtonDown((int)MouseButton.Right) && !isMouseOverUI)
                    {
                        // Cancel all other interaction modes ready for a fresh new pan start
                        if (canStartMovement && ActiveTweaker == null)
                        {
                            MoveCamera.Instance.UserCameraInteractionPanStart();
                        }
                        else
                        {
                            cancelTweaker = true;
                        }
                    }

                    if (Input.GetMouseButtonUp((int)MouseButton.Right))
                    {
                        if (MoveCamera.Instance.CameraInteracted)
                        {
                            processMouseInput = false;      // We were manipulating the camera
                            AldeVan.CameraControl.setCurrentBookmarkSpy(null);
                        }

                        MoveCamera.Instance.UserCameraInteractionPanEnd();

                        // If right mouse was used only in pan mode, allow this mode to be staged for the next user move.
                        if (ActiveTweaker != null)
                        {
                            cancelTweaker = true;
                        }
                    }

                    // Drag (originally middle mouse) when not in Tween
                    if (Input.GetMouseButtonDown((int)MouseButton.Middle) && !isMouseOverUI)
                    {
                        if (canStartMovement && ActiveTweaker == null)
                        {
                            MoveCamera.Instance.UserCameraInteractionDragStart();
                        }
                        else
                        {
                            cancelTweaker = true;
                        }
                    }

                    if (Input.GetMouseButtonUp((int)MouseButton.Middle))
                    {
                        MoveCamera.Instance.UserCameraInteractionDragEnd();

                        // If middle mouse button is used only in drag mode, allow this mode to be staged for the next user move.
                        if (ActiveTweaker != null)
                        {
                            cancelTweaker = true;
                        }
                    }
                }

				// While the left button is held over an active tweaker, the drag is started if
				// needed with a fresh raycast. MouseDragged then runs every frame even when that
				// raycast misses.
				if (leftMouseDown && ActiveTweaker != null)
				{
					if (!ActiveTweaker.IsDragging())
					{
						if (Physics.Raycast(ray, out hit, float.MaxValue, tweakersLayerMask))
						{
							ActiveTweaker.InitializeDrag(hit.point, hit.transform.gameObject);
						}
					}

					ActiveTweaker.MouseDragged(ray, mousePosition);
					MoveCamera.Instance.ForceCTAARefresh();
				}
			}

			return processMouseInput;
		}

        /// <summary>
        /// Walks up the parents until a TweakerToolSet is found, and returns null when the root is
        /// passed without finding one.
        /// </summary>
        private TweakerToolSet FindTweakerToolSetInHierarchy (Transform t)
        {
			while (t != null && t.gameObject.GetComponent<TweakerToolSet>() == null)
			{
				t = t.parent;
			}

			if (t != null && t.gameObject.GetComponent<TweakerToolSet>() != null)
			{
				return t.gameObject.GetComponent<TweakerToolSet>();
			}
			return null;
		}


		/// <summary>
		/// Keyboard is also known as cartesian camera control.
		/// </summary>
		private void HandleCameraKeyboardMovement()
		{
			if (AllowUserCameraMovement && !SettingsManager.Instance.VideoRecorderModeActive)
			{
				float cameraLinear = Input.GetAxis("Vertical");
				float cameraLateral = Input.GetAxis("CameraLateral");
				float cameraRotation = Input.GetAxis("Horizontal");
				float cameraPitch = Input.GetAxis("CameraPitch");
				float cameraVertical = 0;

				// if left or right shift is held, strafing becomes rotation and forward becomes vertical
				if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift))
				{
					cameraRotation += cameraLateral;
					cameraLateral = 0;
					cameraVertical += cameraLinear;
					cameraLinear = 0;
				}

				// If any of the axes have a change, take action
				if (Math.Abs(cameraLinear) > 0.001f || Math.Abs(cameraLateral) > 0.001f || Math.Abs(cameraRotation) > 0.001f || Math.Abs(cameraPitch) > 0.001f || Math.Abs(cameraVertical) > 0.001f)
				{
					MoveCamera.Instance.HandleCameraMovement(cameraLinear, cameraLateral, cameraRotation, cameraPitch, cameraVertical);

					// moving with the keyboard / mouse cancels the bookmark
					AldeVan.CameraControl.setCurrentBookmarkSpy(null);
				}
			}
		}

		/// <summary>
		/// All keyboard handling needs to move to here.
		/// </summary>
		private void HandleZENBEVIOInput(bool processMouseInput, bool allowFloatingMenu)
		{
			Camera mainCamera = ClientChooser.getMainCamera().GetComponent<Camera>();

			#region Mouse Enter / Exit Window

			// Viewport coordinates run from 0 to 1 inside the camera rectangle, so any component
			// outside that range means the pointer left the view.
			Vector3 pt = mainCamera.ScreenToViewportPoint(Input.mousePosition);
			bool outsideBounds = pt.x < 0 || pt.x > 1 || pt.y < 0 || pt.y > 1;
			if (mouseInWindow && outsideBounds)
			{
				if (DesktopUI.Instance != null)
				{
					DesktopUI.Instance.PlaybackControlsUI.Hide();
				}
			}
			else if (!mouseInWindow && !outsideBounds)
			{
				if (DesktopUI.Instance != null)
				{
					// The controls object is activated on every entry, but Show is called only
					// while an animation exists.
					DesktopUI.Instance.PlaybackControlsUI.gameObject.SetActive(true);
				}

				if (DesktopUI.Instance != null && AldeVan.Animation.currentAnimation != null)
				{
					DesktopUI.Instance.PlaybackControlsUI.Show();
				}
			}
			mouseInWindow = !outsideBounds;

			if (Input.GetMouseButtonDown((int)MouseButton.Left) || Input.GetMouseButtonDown((int)MouseButton.Right))
			{
				// Reads DesktopUI.Instance without a null check, so desktop clients need it
				// present.
				allowMouseClickOnRelease = DesktopUI.Instance.IsInputProcessingAllowed();
			}

			#endregion

			#region Main Mouse Button Logic
			// A left release is treated as a pick only if mouse processing is allowed, the press
			// was allowed, at least 0.125 s have passed since the last mouse move and no tweaker
			// is active.
			if (processMouseInput && Input.GetMouseButtonUp((int)MouseButton.Left) && allowMouseClickOnRelease && Time.time > MoveCamera.lastMouseMoveTime + 0.125f && ActiveTweaker == null)
			{
				DesktopUI.Instance.closeCurrentMenu();
				{
					{
						// Not in the middle of a measuring tool action
						if (!MeasuringToolManager.Instance.isEngaged())
						{
							Ray ray = mainCamera.ScreenPointToRay(Input.mousePosition);
							RaycastHit hit;
							bool spheresIntesected = false;
							// Hits on the chaperone layer and on objects with a disabled renderer
							// are skipped. Each retry starts 0.003 units past the hit point; if
							// the ray runs out without a valid hit, the click deselects.
							while (Physics.Raycast(ray, out hit))
							{
								var r = hit.collider.gameObject.GetComponent<Renderer>();

								if (hit.collider.gameObject.layer != chaperoneLayer && (r == null || r.enabled))
								{
									spheresIntesected = true;
									break;
								}

								// Use point, not hit.distance, so we don't enter the hit tile
								ray.origin = hit.point + ray.direction * 0.003f;
							}

							if (spheresIntesected)
							{
								// The entity may be on the hit object or any ancestor. The PICK
								// command carries CTRL DOWN while either Control key is held.
								var objEC = hit.collider.gameObject.GetComponentInParent<EntityComponent>();
								if (objEC != null)
								{
									GenericCommandInvoker gci = ConnectionManager.Instance.getCommand(typeof(GenericCommandInvoker)) as GenericCommandInvoker;
									if (gci != null)
									{
										gci.sendCommand(objEC.Id, "PICK", getControlDownString());
									}
								}
							}
							else
							{
								Deselect();
							}
						}   
					}
				}
			}

			// A right release opens the floating menu at the pointer under the same timing and
			// press conditions as a left-click pick.
			if (allowFloatingMenu & processMouseInput && Input.GetMouseButtonUp((int)MouseButton.Right) && Time.time > MoveCamera.lastMouseMoveTime + 0.125f && allowMouseClickOnRelease && ActiveTweaker == null)
			{
				DesktopUI.Instance.ShowFloatingMenu(Input.mousePosition);
			}
			#endregion
			
			#region Web Socket Commands Sent to Ice

			// If connected to ICE, allow handling of HotKeys
			if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
			{
				// Each hotkey fires once on key release. The digits 1 to 3 work from both the
				// number row and the keypad.
				if (Settings.connectDirectlyToICE == true)
				{
					if (Input.GetKeyUp(KeyCode.B) == true)
					{
						// Ctrl+B sends the camera position for a bookmark, and plain B opens the
						// scenes menu.
						if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
						{
							CameraControl.SendCameraPositionToCaptureBookmarkScene();
						}
                        else
                        {
							var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
							(cm as ExecuteMenuCommandInvoker).sendCommand("Scenes...");
						}
					}
					
					#region Menu
					if (Input.GetKeyUp(KeyCode.Alpha1) || Input.GetKeyUp(KeyCode.Keypad1))
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Window Configuration 1");
					}
					if (Input.GetKeyUp(KeyCode.Alpha2) || Input.GetKeyUp(KeyCode.Keypad2))
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Window Configuration 2");
					}
					if (Input.GetKeyUp(KeyCode.Alpha3) || Input.GetKeyUp(KeyCode.Keypad3))
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Window Configuration 3");
					}
					#endregion

					if (Input.GetKeyUp(KeyCode.F1) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("ICE help");
					}
					if (Input.GetKeyUp(KeyCode.F11) == true)
					{
						MoveCamera.Instance.OutputPosition();
					}
					if (Input.GetKeyUp(KeyCode.F12) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Save screenshot...");
					}
					if (Input.GetKeyUp(KeyCode.Alpha0) == true)
					{
						MoveCamera.Instance.ResetView(true);
					}
					if (Input.GetKeyUp(KeyCode.C) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Show floor grid");
					}

					// L does nothing unless a Control key is held.
					if (Input.GetKeyUp(KeyCode.L) == true)
					{
						if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl))
						{
							var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
							(cm as ExecuteMenuCommandInvoker).sendCommand("Layers...");
						}
					}

					if (Input.GetKeyUp(KeyCode.V) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Environment Settings...");
					}
					// Z and Y send undo and redo only with Control held.
					if (isControlKeyDown() == true) 
					{
						if (Input.GetKeyUp(KeyCode.Z) == true)
						{
							var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
							(cm as ExecuteMenuCommandInvoker).sendCommand("Undo");
						}
						if (Input.GetKeyUp(KeyCode.Y) == true)
						{
							var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
							(cm as ExecuteMenuCommandInvoker).sendCommand("Redo");
						}
					}

					if (Input.GetKeyUp(KeyCode.F5) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Refresh");
					}

					if (Input.GetKeyUp(KeyCode.Delete) == true)
					{
						var cm = ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker));
						(cm as ExecuteMenuCommandInvoker).sendCommand("Delete");
					}
                    
                    // Use this spot to cancel the tweaker.
                    if (Input.GetKeyUp(KeyCode.Escape) && ActiveTweaker != null)
                    {
                        // Update has already handled this Escape release earlier in the frame, and
                        // the tweaker itself is cleared at the start of the next frame.
                        cancelTweaker = true;
                    }
                }
			}
			#endregion
		}

		private bool isControlKeyDown()
		{
			return Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
		}

		/// <summary>
		/// Sends DESELECT ALL with entity id -1, carrying the Control modifier the same way a pick
		/// does.
		/// </summary>
		private static void Deselect()
		{
			GenericCommandInvoker cmd = ConnectionManager.Instance.getCommand(typeof(GenericCommandInvoker)) as GenericCommandInvoker;
			if (cmd != null)
			{
				cmd.sendCommand(-1, "DESELECT ALL", getControlDownString() ?? "");
			}
		}

		/// <summary>
		/// Returns an empty string when no Control key is held, and the CTRL DOWN modifier
		/// otherwise.
		/// </summary>
		private static string getControlDownString()
		{
			if (!Input.GetKey(KeyCode.LeftControl) && !Input.GetKey(KeyCode.RightControl))
				return "";
			return "CTRL DOWN";
		}

		/// <summary>
		/// responds to steamVR controller connected events.
		/// </summary>
		void OnDeviceConnected(int index, bool connected)
		{
			var system = OVR.OpenVR.OpenVR.System;

			if (system == null || system.GetTrackedDeviceClass((uint)index) != OVR.OpenVR.ETrackedDeviceClass.Controller)
				return;

			if (connected)
			{
				Debug.Log(string.Format("Controller {0} connected.", index));
				connectedSteamVRControllerCount++;
			}
			else
			{
				Debug.Log(string.Format("Controller {0} disconnected.", index));
				connectedSteamVRControllerCount--;
			}
		}

		/// <summary>
		/// determines whether the controllers have been connected.
		/// </summary>
		bool AreControllersConnected()
		{
			var clientType = ClientChooser.GetClientType();

			// Oculus client types need both the left and right Touch bits set, so a single
			// connected Touch controller returns false.
			switch (clientType)
			{
				case ClientChooser.ClientType.ANDROID_VR:
				case ClientChooser.ClientType.OCULUS_RIFT:
				case ClientChooser.ClientType.RIFT_OPTITRACK:
				{
					OVRInput.Controller connectedControllers = OVRInput.GetConnectedControllers();
					bool result = ((connectedControllers & OVRInput.Controller.LTouch) != 0) && ((connectedControllers & OVRInput.Controller.RTouch) != 0);
					return result;
				}

				case ClientChooser.ClientType.STEAMVR:
					return connectedSteamVRControllerCount >= 2;

				case ClientChooser.ClientType.WMR:
					// WMR reports only whether setup already happened.
					return controllersAreSetup;

				default:
					return false;
			}
		}

		public bool HasControllers()
		{
			return controllersAreSetup;
		}

		/// <summary>
		/// leftController is null before setup, so callers should check HasControllers first.
		/// </summary>
		public GameObject GetLeftController()
		{
			return leftController.gameObject;
		}

		public GameObject GetRightController()
		{
			return rightController.gameObject;
		}

		/// <summary>
		/// hide Both Hands, for temporarily hiding the Hands during the Communication mode, or just in general.
		/// </summary>
		public void HideControllers()
		{
			if (leftController != null)
				leftController.Hide();
			if (rightController != null)
				rightController.Hide();
		}

		/// <summary>
		/// show both hands, for when exiting Communication mode
		/// </summary>
		public void ShowControllers()
		{
			if (leftController != null)
				leftController.Show();
			if (rightController != null)
				rightController.Show();
		}

		/// <summary>
		/// Sets both controllers to the given interaction mode.
		/// </summary>
		public void SetControllerMode(HandControllerInput.InteractionMode newMode)
		{
			if (leftController != null)
				leftController.SetMode(newMode);
			if (rightController != null)
				rightController.SetMode(newMode);
		}

		/// <summary>
		/// retrieves the position of a controller hand in world space.
		/// </summary>
		/// <param name="which">Which controller to query, either PlayerEffectorType.HAND_LEFT or PlayerEffectorType.HAND_RIGHT</param>
		/// <returns>result position of hand in world space</returns>
		public Vector3 GetControllerPosition(PlayerEffectorType which)
		{
			// An unset controller returns Vector3.zero silently; only an unknown type is logged.
			switch (which)
			{
				case PlayerEffectorType.HAND_LEFT:
					if (leftController != null)
						return leftController.transform.position;
					break;
				case PlayerEffectorType.HAND_RIGHT:
					if (rightController != null)
						return rightController.transform.position;
					break;
				default:
					Debug.LogError("Bad controller type: " + which);
					break;
			}
			return Vector3.zero;
		}

		/// <summary>
		/// retrieves the rotation of a hand in world space.
		/// </summary>
		/// <param name="which">Which controller to query, either PlayerEffectorType.HAND_LEFT or PlayerEffectorType.HAND_RIGHT</param>
		/// <returns>result rotation of hand in world space</returns>
		public Quaternion GetControllerRotation(PlayerEffectorType which)
		{
			// Same rules as GetControllerPosition, but Quaternion.identity is the fallback.
			switch (which)
			{
				case PlayerEffectorType.HAND_LEFT:
					if (leftController != null)
						return leftController.transform.rotation;
					break;
				case PlayerEffectorType.HAND_RIGHT:
					if (rightController != null)
						return rightController.transform.rotation;
					break;
				default:
					Debug.LogError("Bad controller type: " + which);
					break;
			}
			return Quaternion.identity;
		}
		internal bool reconnectClicked = false;
		public void executeReconnectAction()
		{
            // The flag is set before teardown starts, so further clicks return at once.
            if (reconnectClicked) return;

			reconnectClicked = true;
			Debug.Log("Reconnect Button clicked.");
			// Closes the connection and clears all entities and calibration before the UI refresh
			// and the coroutine that switches to discovery.
			ConnectionManager.Instance.connectionClose(ConnectionStateChangeSource.USER);
			EntityManager.Instance.DestroyEverything();
			Calibration.hasEverCalibrated = false;
			if ( HMDUIManager.Instance != null)
				HMDUIManager.Instance.updateMenuButtons();
			StartCoroutine(ClientChooser.instance.switchToDiscovery());
		}

		internal void RumbleDominantHand()
		{
			if (ClientChooser.isHMD(true))
			{
				// Settings.isLeftHanded picks the dominant hand, and nothing rumbles if that
				// controller is not set.
				if (!Settings.isLeftHanded && rightController != null)
				{
					rightController.Rumble();
				}
				else if (Settings.isLeftHanded && leftController != null)
				{
					leftController.Rumble();
				}
			}
		}


		public void DisplayManufacturingInfo(string textInfo, int imageWidth, int imageHeight, byte[] imageData)
		{
			// The previous label is always removed, so an empty or null text only hides it.
			HideManufacturingInfo();

			if( !string.IsNullOrEmpty(textInfo))
			{
				Texture2D texture = null;
				if (imageData != null)
				{
					// A texture is built only when image bytes are supplied; otherwise the label
					// is shown with a null texture.
					texture = GameObjectUtilities.buildTexture(0, imageWidth, imageHeight, imageData, false);
				}

				manufacturingLabel = GameObject.Instantiate(ManufacturingLabelPrefab);

				Transform camTransform = ClientChooser.getMainCamera().transform;
				// The camera's forward direction is flattened onto the horizontal plane. A camera
				// looking 45° down along +z places the label straight ahead on +z; one looking
				// straight down gives a zero vector, which puts the label at the camera.
				Vector3 placementVector = new Vector3(camTransform.forward.x, 0, camTransform.forward.z).normalized;

				manufacturingLabel.transform.position = camTransform.position + placementVector * ManufacturingLabelDistance;
				manufacturingLabel.transform.rotation = Quaternion.LookRotation(placementVector);
				ManufacturingLabelUIActions ma = manufacturingLabel.GetComponent<ManufacturingLabelUIActions>();

				if (ma != null)
				{
					ma.Show(textInfo, texture);
				}
			}
		}

		public void HideManufacturingInfo()
		{
			if ( manufacturingLabel != null)
			{
				Destroy(manufacturingLabel);
				manufacturingLabel = null;
			}
		}


		
		internal void addToFinishMenu(InteractiveObject interactiveObject)
		{
			// Category, subcategory and name are read from the object's action tokens.
			string catName = EntityManager.getValueOfToken(interactiveObject.actionTokens, "category");
			string subCategoryName = EntityManager.getValueOfToken(interactiveObject.actionTokens, "subcategory");
			string name = EntityManager.getValueOfToken(interactiveObject.actionTokens, "name");

			lock( IceFinishMaterials)
			{
				int existingIndex = -1;
				FinishSwatchInfo fsi = new FinishSwatchInfo(catName, subCategoryName, name, null, Color.white, interactiveObject);
				// Matches by object reference and keeps the last match. A repeat replaces the
				// entry at the same index, so the menu order stays stable.
				for (int i = 0; i < IceFinishMaterials.Count; i++)
				{
					if (IceFinishMaterials[i].interactiveObject == interactiveObject)
					{
						existingIndex = i;
					}
				}

				if (existingIndex == -1)
				{
					IceFinishMaterials.Add(fsi);
				}
				else
				{
					IceFinishMaterials.RemoveAt(existingIndex);
					IceFinishMaterials.Insert(existingIndex, fsi);
				}
			}
		}

		/// <summary>
		/// Tablets currently overload "cancel" as the undo action.
		/// </summary>
		/// <returns>true when undo is clicked or certain UI states are encountered, when cancel is desired.</returns>
		public bool isCancelClicked()
		{
            // Only checks whether mouse button 1, the right button, was released this frame.
            return Input.GetMouseButtonUp(1);
		}

		public void triggerHapticFeedback()
		{
		}


		#region Camera Lock Management
		/// <summary>
		/// Waits one frame, then applies lock changes for three states. Going from UserProfile to
		/// Tutorial unlocks once and locks once, so the count is unchanged.
		/// </summary>
		internal IEnumerator handleCameraLockForStateOutsideClickEvent(UIState currentState, UIState newState)
		{
			yield return null;
			handleCameraLockForState(currentState, newState, UIState.UserProfile);
			handleCameraLockForState(currentState, newState, UIState.Tutorial);
			handleCameraLockForState(currentState, newState, UIState.PlayVideo);
		}

		/// <summary>
		/// The entry test runs first, so when oldState and newState are both testState, one more
		/// lock is added.
		/// </summary>
		private static void handleCameraLockForState(UIState oldState, UIState newState, UIState testState)
		{
			if (newState == testState)
			{
				UserInteractionManager.Instance.LockCameraMovement();
			}
			else if (oldState == testState)
			{
				UserInteractionManager.Instance.UnlockCameraMovement();
			}
		}

		#endregion


		#region InteractivityController implementation
		public CollidableController getCollidableController()
		{
			return null;            // We don't need this for desktop client
		}
		public void Rumble()
		{

		}

		public GameObject getThisDeviceGameObject()
		{
			return null;            // We don't need this for desktop client
		}

		/// <summary>
		/// On AR clients, a first touch ending this frame counts as a trigger release; on desktop,
		/// a left mouse release does.
		/// </summary>
		public int getTriggerUp()
		{
			if (ClientChooser.isWindowedARClient())
			{
				bool fingerLifted = false;
				if (Input.touchCount > 0)
					fingerLifted = (Input.touches[0].phase == TouchPhase.Ended);
				if (fingerLifted)
					return 1;
			}
			else if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D && Input.GetMouseButtonUp((int)MouseButton.Left))
			{
				return 1;
			}

			return 0;
		}

		/// <summary>
		/// On AR clients, only a touch in the Canceled phase counts, not a finger lifted normally.
		/// </summary>
		public bool getCancelClicked()
		{
			if (ClientChooser.isWindowedARClient())
			{
				bool fingerLifted = false;
				if (Input.touchCount > 0)
					fingerLifted = (Input.touches[0].phase == TouchPhase.Canceled);
				return fingerLifted;
			}
			else if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D && Input.GetMouseButtonUp((int)MouseButton.Right))
			{
				return true;
			}
			return false;
		}

		public bool isRightController()
		{
			return true; // this one, yes.
		}

		/// <summary>
		/// On AR clients, a first touch counts as held once it is Moved or Stationary, so the frame
		/// a touch begins returns 0; on desktop, the middle button counts.
		/// </summary>
		public int getTrigger()
		{
			if (ClientChooser.isWindowedARClient())
			{
				bool fingerDown = false;
				if (Input.touchCount > 0)
					fingerDown = (Input.touches[0].phase == TouchPhase.Moved || Input.touches[0].phase == TouchPhase.Stationary);
				if (fingerDown )
					return 1;
			}
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D && Input.GetMouseButton((int)MouseButton.Middle))
            {
                return 1;
            }

            return 0;
		}

		public bool isDominantHand()
		{
			return true; // assume this is the dominant hand for now
		}

		public void GoToHandAnimationState(HandControllerInput.HandAnimationState newState)
		{
		
		}
		

		/// <summary>
		/// this is where thin clients set whether the hit was intersected with anything.
		/// </summary>
		public void setIntersectionHit(RaycastHit hit)
		{
		}
		#endregion

		#region Finish Management

		/// <summary>
		/// Describes one finish swatch for the finish menu, built either from fixed test data or
		/// from an interactive object's tokens.
		/// </summary>
		public class FinishSwatchInfo
		{
			public string categoryName;
			public string subCategoryName;
			public Texture2D texture;
			public Color color;
			public string name;
			public InteractiveObject interactiveObject;
			public int tileTypeMask;

			public FinishSwatchInfo(string categoryName, string subCategoryName, string name, Texture2D texture, Color color, InteractiveObject interactiveObject = null)
			{
				this.categoryName = categoryName;
				this.subCategoryName = subCategoryName;
				this.name = name;
				this.texture = texture;
				this.color = color;
				this.interactiveObject = interactiveObject;

				// tileTypeMask sets bit 1 for a token containing _FM_, bit 2 for _CM_ and bit 4
				// for DML_. Tokens with _FM_ and DML_ give 5, and without an interactive object
				// the mask stays 0.
				if (interactiveObject != null)
				{
					bool hasCM = false;
					bool hasFM = false;
					bool hasDML = false;
					foreach (string token in interactiveObject.actionTokens)
					{
						if (token.Contains("_CM_"))
							hasCM = true;
						if (token.Contains("_FM_"))
							hasFM = true;
						if (token.Contains("DML_"))
							hasDML = true;
					}
					tileTypeMask |= hasFM ? 1 : 0;
					tileTypeMask |= hasCM ? 2 : 0;
					tileTypeMask |= hasDML ? 4 : 0;
				}
			}
		}

		/// <summary>
		/// Built in Start from TestTextures, and null when exactly 11 textures are not supplied.
		/// </summary>
		public FinishSwatchInfo[] TestMaterials;

		#endregion

		#region Utility
		/// <summary>
		/// Set in Start. Before that it is 0, which makes the raycasts in
		/// findIntersectingGameObject hit nothing.
		/// </summary>
		static int DefaultLayerMask = 0;
		/// <summary>
		/// At -1, the shift in Start uses a count of 31, because C# keeps only the low five bits of
		/// an int shift count; so layer 31 is the one excluded.
		/// </summary>
		static int chaperoneLayer = -1;

		/// <summary>
		/// Convenience overload that discards the hit details.
		/// </summary>
		internal static GameObject findIntersectingGameObject(Ray ray, float maxDistance = 100f, float avoidCollisionOffset = 0.0f)
		{
			RaycastHit hit;
			return findIntersectingGameObject(ray, out hit, maxDistance, avoidCollisionOffset);
		}

		// This seems reasonable to have on UIM, because Masters often ask for this around the system
		internal static GameObject findIntersectingGameObject(Ray ray, out RaycastHit hit, float maxDistance = 100f, float avoidCollisionOffset = 0.0f)
		{
			// Move the origin forward so we avoid collision with our own avatar colliders
			ray.origin = ray.origin + ray.direction * avoidCollisionOffset;

			// Objects without an enabled renderer are skipped. Each retry starts 0.01 past the
			// hit, and the hit distance is taken from the remaining range: with 100 left and a
			// hidden hit at 30, the next cast has 70.
			while (Physics.Raycast(ray, out hit, maxDistance, DefaultLayerMask))
			{
				// Some objects are now movable, move them forward instead of failing to locate what is behind them
				Renderer renderer = hit.collider.gameObject.GetComponent<Renderer>();
				if (renderer != null && renderer.enabled)
				{
					return hit.collider.gameObject;
				}

				ray = new Ray(hit.point + ray.direction * 0.01f, ray.direction);
				maxDistance -= hit.distance;
			}

			return null;
		}
		#endregion
	}


}
