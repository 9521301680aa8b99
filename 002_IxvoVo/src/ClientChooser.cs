/*
 * Picks how this program runs (desktop spectator, compositing camera, a range of headsets, or a
 * mobile or AR device) and reconfigures the scene to match. A chosen ClientType goes to
 * setupClient, either from the on-screen chooser window or from other code. setupClient first
 * switches every rig, camera and UI object off, then switches on only what that type needs and
 * sets the shared Settings, rendering limits and connection flags. A coroutine finishes the sky
 * and render style once a main camera exists. The static helpers read the stored type, so their
 * answers only fit after setupClient has run.
 */
using UnityEngine;
using VRStandardAssets.Utils;
using IxvoVo;
using Multiplayer = IxvoVo.Multiplayer;
using ZENBEVIO.UI;

using System.Collections;
using System.Collections.Generic;

public class ClientChooser : MonoBehaviour {
	/// <summary>
	/// OnGUI draws the chooser only while this is true; CloseWindow clears it after any button
	/// choice.
	/// </summary>
	private bool showWindow = true;

	/// <summary>
	/// Static fields are set before instance initializers run, so w and h are already known here
	/// and the window starts centred; on a 1920x1080 screen it sits at x 760, y 315.
	/// </summary>
	private Rect windowRect = new Rect((Screen.width - w)/2, (Screen.height - h)/2, w, h);

	/// <summary>
	/// One client type is shared by the whole process. It stays NORMAL_3D until setupClient records
	/// another one.
	/// </summary>
	private static ClientType clientType = ClientType.NORMAL_3D;

	/// <summary>
	/// Only the desktop and VR values are assigned in this class, in setupClient.
	/// </summary>
	public enum AspectRatioDevice
	{
		Mobile_AspectRatio_16x9,
		Mobile_AspectRatio_19Point5x9,
		Mobile_AspectRatio_4x3,
		Desktop_AspectRatio_16x9,
		VR_AspectRatio_16x9
	};

	/// <summary>
	/// Each value has its own branch in setupClient. Types with no branch there, such as VIDEO_360
	/// or USER_CHOOSES, still get the shared teardown and the later generic steps.
	/// </summary>
	public enum ClientType
	{
		NORMAL_3D,
		DUMMY_OPTITRACK,
		RIFT_OPTITRACK,
		OCULUS_RIFT,
		STEAMVR,
		COMPOSITE_MACHINE,
		VIDEO_360,
		DOUBLE_COMPOSITE_SOURCE,
		DOUBLE_COMPOSITE_SOURCE_GREENSCREEN,
		GREEN_SCREEN_COMPOSITER,
		REALITY,
		HOLOLENS,
		WMR,
		ANDROID,
		ANDROID_TANGO,
		ANDROID_AR,
		ANDROID_VR,
		IOS,
		USER_CHOOSES
	};

	/// <summary>
	/// Size of the chooser window in pixels. It is read by the windowRect initializer above.
	/// </summary>
	private static int w = 400, h = 450;

	/// <summary>
	/// Scene objects found by name in Awake, so any object missing at that point stays null for the
	/// rest of the run. setupClient checks most of them before use.
	/// </summary>
	private static GameObject compositing;
	private static GameObject camera;
	private static GameObject settingsManager;
	private static GameObject vrManager;
	private static GameObject uiCanvas;
    private static GameObject vrCameraUI;
	private static GameObject TangoRoot;

	/// <summary>
	/// Rigs and UI set in the inspector. setupClient turns each one off before enabling only those
	/// the chosen type uses.
	/// </summary>
	public GameObject ViveCameraRig;
	public GameObject riftCamParent;
	public GameObject riftCam;
	public GameObject riftEyePositionCam;
	public GameObject riftAvatar;
	public GameObject HMDUI;
	public GameObject VRTKManager;
	public GameObject VRTKScripts;
	public GameObject SteamVR;
	public GameObject EventSystem;
	//
	public GameObject menuScapePrefab;
	/// <summary>
	/// Created by setupClient for headset clients that do not connect directly, under the stage
	/// object, and left inactive.
	/// </summary>
	internal GameObject menuScape;

	/// <summary>
	/// Set in Awake only when a "PPVolume" object carrying this component is found; otherwise it
	/// stays null.
	/// </summary>
	internal static PPVolumeChooser PPVolumeChooser = null;

	private static GameObject mixedRealityCameraParent;
	private static GameObject androidARCamera;

	/// <summary>
	/// Bound to the "Connect" toggle in the chooser window, so it keeps whatever the user last
	/// chose.
	/// </summary>
	public static bool allowConnect = true;
	/// <summary>
	/// Record which button of the graphics warning dialog was pressed. Both are cleared each time
	/// the dialog is shown, and the dialog's close callback reads ContinueClicked.
	/// </summary>
	private static bool ContinueClicked = false;
	private static bool CloseClicked = false;

	/// <summary>
	/// Set by setupClient for a desktop client on a matching graphics vendor. It lowers the
	/// rendering level and gates informUserAboutIntelProblems.
	/// </summary>
	internal static bool intelWarning = false;

	/// <summary>
	/// Set in Awake. The static methods that touch inspector fields go through it, so they expect a
	/// ClientChooser to have woken first.
	/// </summary>
	public static ClientChooser instance;
	/// <summary>
	/// PlayerPrefs keys. The address and height keys are written in onConnectClicked, and the
	/// address key is read back for Android clients.
	/// </summary>
	public const string PLAYER_PREFS_ICE_IP_ADDRESS = "ICEIPAddress";
	public const string PLAYER_PREFS_HEIGHT = "HeadHeight";
	public const string PLAYER_PREFS_HAS_COMPLETED_TUTORIAL = "HasCompletedTutorial";
	public const string PLAYER_PREFS_LAST_MARKETING_VERSION_SEEN = "MarketingVersion";
	public const string PLAYER_PREFS_HAS_COMPLETED_NEW_TUTORIAL = "HasCompletedNewTutorial";

	public static ClientType GetClientType()
	{
		return clientType;
	}

	/// <summary>
	/// Only the desktop spectator type counts as windowed here; the AR phone types are covered by
	/// isWindowedARClient.
	/// </summary>
	internal static bool isWindowedClient()
	{
		if (clientType == ClientType.NORMAL_3D)
		{
			return true;
		}

		return false;
	}

	/// <summary>
	/// GameObject.Find returns active objects only, so each object looked up here must still be
	/// active when Awake runs. This is why the Android canvas and Tango root are found first and
	/// hidden afterwards.
	/// </summary>
	void Awake()
	{
		Debug.Log(this.gameObject.name + " awake. 1 of 2");
		compositing = GameObject.Find("Compositing");
		camera = GameObject.Find("Camera");
		settingsManager = GameObject.Find("SettingsManager");
		vrManager = GameObject.Find("[VRTK_SDKManager]");
		uiCanvas = GameObject.Find("UICanvas");
		vrCameraUI = GameObject.Find("VRCameraUI");
		// The same field is reused, so the result of this lookup replaces the "UICanvas" result
		// from two lines above.
		uiCanvas = GameObject.Find("AndroidUICanvas");

		if (uiCanvas != null)
		{
			uiCanvas.SetActive(false);
		}

		TangoRoot = GameObject.Find("Tango Root");

		if (TangoRoot != null)
		{
			TangoRoot.SetActive(false);
		}

		mixedRealityCameraParent = GameObject.Find("MixedRealityCameraParent");
		androidARCamera = GameObject.Find("First Person Camera");

		// Post-processing volume selection is left to PPVolumeChooser. setupClient and
		// enablePostProcessing go through it.
		GameObject ppVolume = GameObject.Find("PPVolume");

		if (ppVolume != null)
		{
			PPVolumeChooser = ppVolume.GetComponent<PPVolumeChooser>();
		}

		instance = this;
		Debug.Log(this.gameObject.name + " awake. 2 of 2");
	}

	void OnGUI()
	{
		// Both the global setting and showWindow must be true, so a build with GUI selection off
		// never shows the window.
		if (Settings.useGUIToSelectMode && showWindow)
		{
			// GUI.Window returns the rect after any drag by the user, and storing it keeps the
			// window where it was dropped.
			windowRect = GUI.Window(0, windowRect, BuildUI, "Choose a Client");
		}
	}

	/// <summary>
	/// Lays out rows top to bottom by moving beginningHeight down after each control. The first
	/// label is at y 20, the tracking label at 60, the text field at 80, the toggle at 120, and the
	/// first button at 160, then every 30 px. Camera movement is locked on every pass while the
	/// window is shown.
	/// </summary>
	private void BuildUI(int windowID)
	{
		UserInteractionManager.Instance.LockCameraMovement();

		float singleHeight = 20;
		float beginningHeight = 20;
		float bigSpacing = 20;
		float smallSpacing = 10;

		GUI.Label(new Rect(10, beginningHeight, 300, singleHeight), "Choose a Client type");
		beginningHeight += singleHeight + bigSpacing;

		GUI.Label(new Rect(10, beginningHeight, 300, singleHeight), "Client's physical Tracking Area (Enter Name)");
		beginningHeight += singleHeight;

		// The text field gets the current name and returns the edited text, which is written
		// straight back each frame.
		Settings.setTrackingAreaName(GUI.TextField(new Rect(10, beginningHeight, 300, singleHeight), Settings.getTrackingAreaName()));
		beginningHeight += singleHeight + bigSpacing;

		allowConnect = GUI.Toggle(new Rect(10, beginningHeight, 300, singleHeight), allowConnect, "Connect to IxvoVo");
		beginningHeight += singleHeight + bigSpacing;

		// Which buttons are offered depends on whether XR is enabled: the capture and compositing
		// types without it, the headset types with it.
		if (Settings.captureInGameMode && !UnityEngine.XR.XRSettings.enabled)
		{
			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Reality Cam"))
			{
				setupClient(ClientType.REALITY);
				// Each button records the type first and then hides the window, so the window does
				// not draw again.
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Mix Cam (Composite)"))
			{
				setupClient(ClientType.COMPOSITE_MACHINE);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Virtual Cam (Spectator, 3D View)"))
			{
				setupClient(ClientType.NORMAL_3D);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Hololens Tracker (Optitrack only)"))
			{
				setupClient(ClientType.DUMMY_OPTITRACK);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Double Composite Source"))
			{
				setupClient(ClientType.DOUBLE_COMPOSITE_SOURCE);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Double Composite Source/Green Screen"))
			{
				setupClient(ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "Green Screen Compositer"))
			{
				setupClient(ClientType.GREEN_SCREEN_COMPOSITER);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;
		}

		if (Settings.captureInGameMode && UnityEngine.XR.XRSettings.enabled)
		{
			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "VR Player (Oculus + Optitrack)"))
			{
				setupClient(ClientType.RIFT_OPTITRACK);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

            if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "VR Player (SteamVR)"))
			{
				setupClient(ClientType.STEAMVR);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "VR Player (Oculus)"))
			{
				setupClient(ClientType.OCULUS_RIFT);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;

			if (GUI.Button(new Rect(10, beginningHeight, 300, singleHeight), "VR Player (Windows Mixed Reality)"))
			{
				setupClient(ClientType.WMR);
				CloseWindow();
			}
			beginningHeight += singleHeight + smallSpacing;
		}

		// With capture off, no client buttons are drawn, so nothing can be chosen from this
		// window.
		if (!Settings.captureInGameMode)
		{
			GUI.Label(new Rect(10, beginningHeight, 600, singleHeight * 2), "Cannot Play in Editor until\nSettings.captureInGameMode is set to true.");
			beginningHeight += singleHeight * 2 + smallSpacing;
		}

		GUI.Label(new Rect(10, beginningHeight, 300, singleHeight), "Virtual Reality Support " + (UnityEngine.XR.XRSettings.enabled ? "ENABLED" : "DISABLED"));
		beginningHeight += singleHeight + smallSpacing;
	}

	/// <summary>
	/// Holds the desktop main camera between calls. setupClient clears it so a new type looks the
	/// camera up again.
	/// </summary>
	private static GameObject cachedMainCamera = null;

	/// <summary>
	/// Oculus-style clients always get the inspector's eye-position camera, and that result is not
	/// cached. Every other type gets Camera.main's object, cached on first use.
	/// </summary>
	public static GameObject getMainCamera()
	{
		if (isOculusClient())
		{
			return instance.riftEyePositionCam;
		}
		if (cachedMainCamera == null)
		{
			cachedMainCamera = Camera.main.gameObject;
		}
		return cachedMainCamera;
	}

	/// <summary>
	/// For Oculus-style clients, it searches every camera under the eye-position camera's parent
	/// and keeps those named "LeftEyeAnchor" or "RightEyeAnchor", so stereo effects touch both
	/// eyes. For other clients the list holds the single main camera.
	/// </summary>
	public static List<Camera> getMainCameras()
	{
		List<Camera> cameras = new List<Camera>(1);

		if (isOculusClient())
		{
			foreach (Camera c in getMainCamera().transform.parent.GetComponentsInChildren<Camera>())
			{
				if (c.gameObject.name.Equals("LeftEyeAnchor"))
				{
					cameras.Add(c);
				}
				if (c.gameObject.name.Equals("RightEyeAnchor"))
				{
					cameras.Add(c);
				}
			}
			return cameras;
		}

		GameObject main = getMainCamera();
		if (main != null)
		{
			cameras.Add(main.GetComponent<Camera>());
		}
		else
		{
			cameras.Add(Camera.main);
		}

		return cameras;
	}

	/// <summary>
	/// Returns the object whose transform calibration should move: the WMR camera's parent, the
	/// Rift rig parent for OCULUS_RIFT and ANDROID_VR, or the main camera itself for any other
	/// type.
	/// </summary>
	public static GameObject getCameraParentObjectForCalibration()
	{
		if (clientType == ClientType.WMR)
		{
			return Camera.main.transform.parent.gameObject;
		}
		else if (clientType == ClientType.OCULUS_RIFT || clientType == ClientType.ANDROID_VR)
		{
			return instance.riftCamParent;
		}
		return Camera.main.gameObject;
	}

	/// <summary>
	/// The desktop UI height is subtracted only for a directly connected desktop spectator. For
	/// example, a 1080 px screen with a 120.7 px UI gives 1080 - 120 = 960, since the cast
	/// truncates.
	/// </summary>
	public static int getScreenHeightWithoutUI()
	{
		if (Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D && DesktopUI.Instance != null)
		{
			float UIHeight = DesktopUI.Instance.GetUIHeight();
			return Screen.height - (int)UIHeight;
		}

		return Screen.height;
	}

	/// <summary>
	/// The order matters. Record the type, drop the cached camera, rebuild the hierarchy, switch
	/// off every rig, camera and UI, then enable only what this type needs. After that come
	/// compositing, headset extras, the shadow-light budget, the deferred camera coroutine, the
	/// connection request and, for controller headsets, stored calibration.
	/// </summary>
	public static void setupClient(ClientType clientType)
	{
		// This is stored before anything else because the is* helpers called further down read it.
		ClientChooser.clientType = clientType;

		Debug.Log("Setting up client: " + clientType);

		cachedMainCamera = null;
		EntityManager.Instance.setupGameObjectHierarchy();

		// Cleared here and set again only by the compositing branch, so
		// SettingsManager.SetupCompositing below sees the final value.
		Settings.doCompositing = false;

		if (compositing != null)
		{
			compositing.SetActive(false);
		}

		if (camera != null)
		{
			camera.SetActive(false);
		}

		if (instance != null && instance.ViveCameraRig != null)
		{
			instance.ViveCameraRig.SetActive(false);
		}

		if (vrManager != null)
		{
			vrManager.SetActive(false);
		}

		if (instance != null && instance.riftCamParent != null)
		{
			instance.riftCamParent.SetActive(false);
		}

		if (instance != null && instance.riftAvatar != null)
		{
			instance.riftAvatar.SetActive(false);
		}

		if (instance != null && instance.HMDUI != null)
		{
			instance.HMDUI.SetActive(false);
		}

		if (instance != null && instance.EventSystem != null)
		{
			instance.EventSystem.SetActive(false);
		}

		if (uiCanvas != null)
		{
			uiCanvas.SetActive(false);
		}

		if (TangoRoot != null)
		{
			TangoRoot.SetActive(false);
		}

		if (mixedRealityCameraParent != null)
		{
			mixedRealityCameraParent.SetActive(false);
		}

		// Switches off the gaze and reticle components on the camera that applies to the new type,
		// and hides the shared VR camera UI.
		setVRCameraComponentsEnabled(false);

		FlyAround flyAround = null;
		if (camera != null)
		{
			flyAround = camera.GetComponent<FlyAround>();

			if (flyAround != null)
			{
				flyAround.enabled = false;
			}
		}
		// Headset types get the VR post-processing volume first. The desktop branch switches to
		// the normal volume later.
		if(isStandardVR() || isMobileHMD())
		{
			if(PPVolumeChooser != null)
			{
				PPVolumeChooser.activate(PPVolumeChooser.vrVolume);
			}
		}

		Settings.ConnectionPin = "pass";

		// Reset here so that isARPlayer ends up true only when one of the branches below sets it.
		Settings.isARPlayer = false;
		if (clientType == ClientType.NORMAL_3D)
		{
			// The desktop spectator gets the camera back, a fresh standard sky bound to that
			// camera, and the interior audio zone.
			MoveCamera.Instance.ResetView(true);

			UnityEngine.XR.XRSettings.enabled = false;
			enableEventSystem();
			Settings.playerType = Multiplayer.PlayerType.SPECTATOR;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;

			UserInteractionManager.Instance.UnlockCameraMovement();
			camera.SetActive(true);

			GameObject enviroStandard = Instantiate(EnvironmentManager.Instance.EnviroStandard, EnviroSkyMgr.instance.transform);

			EnviroSkyMgr.instance.enviroHDInstance = enviroStandard.GetComponent<EnviroSky>();

			EnviroSkyMgr.instance.enviroHDInstance.Player = camera;
			EnviroSkyMgr.instance.enviroHDInstance.PlayerCamera = camera.GetComponent<Camera>();
			EnviroSkyMgr.instance.ActivateHDInstance();

			EnviroSkyMgr.instance.SetAutoWeatherUpdates(false);
			EnviroSkyMgr.instance.useVolumeLighting = false;

			setupInteriorVolumes();

			if(PPVolumeChooser != null)
			{
				PPVolumeChooser.activate(PPVolumeChooser.normalVolume);
			}
			Settings.aspectRatio = AspectRatioDevice.Desktop_AspectRatio_16x9;

			if (flyAround != null)
			{
				flyAround.enabled = true;
			}

			Settings.deviceType = Multiplayer.DeviceType.PC;

			// The vendor name is lower-cased before the check, so upper or mixed case in the
			// driver string still matches.
			if (SystemInfo.graphicsDeviceVendor.ToLower().Contains("intel"))
			{
				intelWarning = true;
				Debug.Log("intelWarning=" + intelWarning);

				// For direct connections the warning is not raised here. intelWarning still cuts
				// the rendering level further down.
				if (!Settings.connectDirectlyToICE)
				{
					informUserAboutIntelProblems();
				}
			}
		}
		else if (clientType == ClientType.ANDROID_AR)
		{
			Settings.playerType = Multiplayer.PlayerType.USER_HEAD_ONLY;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;

			Settings.isARPlayer = true;
		}
		else if (clientType == ClientType.ANDROID || clientType == ClientType.ANDROID_TANGO)
		{
			Settings.playerType = Multiplayer.PlayerType.SPECTATOR;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;

			// Tango shows its AR root and acts as a head-only AR player. Plain Android uses the
			// normal camera with post-processing off.
			if (clientType == ClientType.ANDROID_TANGO)
			{
				Settings.isARPlayer = true;
				Settings.playerType = Multiplayer.PlayerType.USER_HEAD_ONLY;
				Debug.Log("Setting Tango Camera active");

				TangoRoot.SetActive(true);
			}
			else if (camera != null)
			{
				camera.SetActive(true);
				enablePostProcessing(false);
			}

			if (uiCanvas != null)
			{
				uiCanvas.SetActive(true);
			}
			if (clientType != ClientType.ANDROID_AR)
			{
				// Puts the last address saved by onConnectClicked into the address field.
				string iceIPAddress = PlayerPrefs.GetString(PLAYER_PREFS_ICE_IP_ADDRESS);
				if (iceIPAddress != null)
				{
					HandleVRInteraction.Instance.SetIpAddressText(iceIPAddress);
				}
			}

			if (clientType != ClientType.ANDROID_AR)
			{
				// With an active XR device the phone acts as a headset: head-only player, no
				// on-screen canvas, and an immediate connection request.
				if (UnityEngine.XR.XRSettings.enabled && UnityEngine.XR.XRSettings.isDeviceActive)
				{
					setVRCameraComponentsEnabled(true);
					Settings.playerType = Multiplayer.PlayerType.USER_HEAD_ONLY;

					if (uiCanvas != null)
					{
						uiCanvas.SetActive(false);
					}

					ConnectionManager.doConnect = true;
				}
				else
				{
					// Without XR the canvas becomes a screen overlay, and its reference resolution
					// is scaled by 0.6 (1920x1080 becomes 1152x648), which draws the UI larger on
					// the phone screen.
					uiCanvas.GetComponent<Canvas>().renderMode = UnityEngine.RenderMode.ScreenSpaceOverlay;
					uiCanvas.GetComponent<UnityEngine.UI.CanvasScaler>().referenceResolution *= 0.6f;
				}
			}
		}
		else if (clientType == ClientType.RIFT_OPTITRACK)
		{
			// Position comes from the tracking stream, not the headset. Headset position tracking
			// is turned off and the rig's local pose is zeroed so that the stream alone moves it.
			UnityEngine.XR.XRSettings.enabled = true;
			Settings.deviceType = Multiplayer.DeviceType.Rift;
			Settings.playerType = Multiplayer.PlayerType.USER_ACTOR;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;

			instance.riftAvatar.SetActive(true);
			instance.riftCamParent.SetActive(true);
			if (instance.riftCamParent.GetComponent<CameraWrangler>() != null)
			{
				instance.riftCamParent.GetComponent<CameraWrangler>().enabled = false;
			}
			instance.riftCamParent.transform.localPosition = Vector3.zero;
			instance.riftCamParent.transform.localRotation = Quaternion.identity;

			setVRCameraComponentsEnabled(true);

            OVRManager ovm = instance.riftCamParent.GetComponentInChildren<OVRManager>();
			ovm.trackingOriginType = OVRManager.TrackingOrigin.EyeLevel;
			ovm.usePositionTracking = false;

			instance.HMDUI.SetActive(true);

			// A new OptitrackHmd is added on every setup of this type. It follows the rigid body
			// with Settings.selfRigidBodyId through the shared streaming client, which is switched
			// on too.
			OptitrackHmd optitrackHMDScript = instance.riftCamParent.AddComponent<OptitrackHmd>();
			OptitrackStreamingClient client = OptiTrackManager.Instance.getOptitrackClient();
			optitrackHMDScript.StreamingClient = client;

			optitrackHMDScript.RigidBodyId = Settings.selfRigidBodyId;
			client.gameObject.SetActive(true);
		}
		else if (clientType == ClientType.DUMMY_OPTITRACK)
		{
			Settings.playerType = Multiplayer.PlayerType.SPECTATOR;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.VRPN;

			camera.SetActive(true);
		}
		else if (clientType == ClientType.STEAMVR)
		{
			UnityEngine.XR.XRSettings.enabled = true;

			Settings.playerType = Multiplayer.PlayerType.USER_WITH_HANDS;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;
			instance.VRTKScripts.SetActive(true);
			instance.VRTKManager.SetActive(true);
			instance.ViveCameraRig.SetActive(true);
			instance.SteamVR.SetActive(true);
			instance.HMDUI.SetActive(true);
		}
		else if (clientType == ClientType.OCULUS_RIFT || clientType == ClientType.ANDROID_VR)
		{
			UnityEngine.XR.XRSettings.enabled = true;
			Settings.playerType = Multiplayer.PlayerType.USER_WITH_HANDS;
			// Only OCULUS_RIFT forces the Rift device type. For ANDROID_VR the device type already
			// in Settings decides: GearVR means head only, Quest means hands.
			if (clientType == ClientType.OCULUS_RIFT)
			{
				Settings.deviceType = Multiplayer.DeviceType.Rift;
			}
			if (Settings.deviceType == Multiplayer.DeviceType.GearVR)
			{
				Settings.playerType = Multiplayer.PlayerType.USER_HEAD_ONLY;
			}
			else if (Settings.deviceType == Multiplayer.DeviceType.Quest)
			{
				Settings.playerType = Multiplayer.PlayerType.USER_WITH_HANDS;
			}
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;
			instance.riftCamParent.SetActive(true);
			
			if (instance.riftCamParent.GetComponent<CameraWrangler>() != null)
			{
				// CameraWrangler runs only when self telemetry comes from the external source. In
				// that case headset position tracking is also turned off below, so the rig is not
				// moved twice.
				instance.riftCamParent.GetComponent<CameraWrangler>().enabled = Settings.selfTelemetryFromFlurry;
			}
			instance.riftCamParent.transform.localPosition = Vector3.zero;
			instance.riftCamParent.transform.localRotation = Quaternion.identity;
			instance.HMDUI.SetActive(true);

			if (Settings.selfTelemetryFromFlurry)
			{
				OVRManager ovm = instance.riftCamParent.GetComponentInChildren<OVRManager>();
				ovm.usePositionTracking = false;
				ovm.trackingOriginType = OVRManager.TrackingOrigin.EyeLevel;
			}

			// Works on each eye camera from getMainCameras. The desktop CTAA components are turned
			// off on each eye except on ANDROID_VR, and ambient occlusion in the current volume is
			// set to High.
			List<Camera> cameras = getMainCameras();
			foreach (Camera cam in cameras)
			{
				if (GetClientType() != ClientType.ANDROID_VR)
				{
					cam.gameObject.GetComponent<CTAAVR_OCULUS>().enabled = false;
					cam.gameObject.GetComponent<CTAAVelocity_Oculus>().enabled = false;
					cam.gameObject.GetComponent<CTAAVRJitter_Oculus>().enabled = false;
				}

				if(PPVolumeChooser != null)
				{
					PPVolumeChooser.currentVolume.profile.GetSetting<UnityEngine.Rendering.PostProcessing.AmbientOcclusion>().quality.Override(
					UnityEngine.Rendering.PostProcessing.AmbientOcclusionQuality.High);
				}
			}
		}
		else if (clientType == ClientType.HOLOLENS)
		{
			Settings.playerType = Multiplayer.PlayerType.USER_HEAD_ONLY;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;
			Settings.isARPlayer = true;
			Settings.deviceType = Multiplayer.DeviceType.HoloLens;
			
			camera.SetActive(true);
		}
		else if (clientType == ClientType.WMR)
		{
			UnityEngine.XR.XRSettings.enabled = true;
			Calibration.Instance.SimpleCalibrationMethodSelected = true;
			Settings.playerType = Multiplayer.PlayerType.USER_WITH_HANDS;
			Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;
			Settings.deviceType = Multiplayer.DeviceType.WindowsMixedReality;

			mixedRealityCameraParent.SetActive(true);
			mixedRealityCameraParent.transform.localPosition = Vector3.zero;
			mixedRealityCameraParent.transform.localRotation = Quaternion.identity;
		}
		else
		{
			// The compositing types share one setup: a desktop PC compositing machine with the
			// camera on. The DOUBLE sources also turn post-processing off, and every type but
			// COMPOSITE_MACHINE hides the site location object.
			if (clientType == ClientType.COMPOSITE_MACHINE ||
				clientType == ClientType.DOUBLE_COMPOSITE_SOURCE ||
				clientType == ClientType.GREEN_SCREEN_COMPOSITER ||
				clientType == ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN ||
				clientType == ClientType.REALITY)
			{
				enableEventSystem();
				Settings.deviceType = Multiplayer.DeviceType.PC;

				Settings.isARPlayer = true;
				Settings.doCompositing = true;
				Settings.playerType = Multiplayer.PlayerType.COMPOSITE_MACHINE;
				Settings.telemetrySourceType = Multiplayer.TelemetrySourceType.LOCAL;
				camera.SetActive(true);

				if (clientType == ClientType.DOUBLE_COMPOSITE_SOURCE || clientType == ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN)
				{
					enablePostProcessing(false);
				}

				if (clientType== ClientType.DOUBLE_COMPOSITE_SOURCE || clientType == ClientType.GREEN_SCREEN_COMPOSITER || clientType == ClientType.DOUBLE_COMPOSITE_SOURCE_GREENSCREEN || clientType == ClientType.REALITY)
				{
					ICEscapesManager.Instance.getIceSiteLocationObject().SetActive(false);
				}
			}
			else if (clientType == ClientType.IOS)
			{
				if (camera != null)
				{
					camera.SetActive(true);
				}
				Settings.isARPlayer = true;
			}
		}

		// Runs after every branch so it sees the doCompositing value chosen above.
		settingsManager.GetComponent<SettingsManager>().SetupCompositing();

		// This also covers HOLOLENS, so HoloLens gets the VR aspect ratio and the sun update as
		// well.
		if (isHMD())
		{
			Settings.aspectRatio = AspectRatioDevice.VR_AspectRatio_16x9;
			EntityManager.Instance.updateSunVisibility();
			if (!Settings.connectDirectlyToICE)
			{
				instance.menuScape = Instantiate(instance.menuScapePrefab, EntityManager.Instance.getStageGameObject().transform);
				instance.menuScape.SetActive(false);
			}
		}

		// The shadow-light budget and quality level depend on the device class: WMR 1,
		// desktop-class VR 8 on High, mobile VR 2 on Medium, and the desktop spectator uses the
		// deferred constant on Ultra. Other types keep whatever was set before.
		if(GetClientType() == ClientType.WMR)
		{
			EntityManager.MaxNumberOfLightsWithShadows = 1;
		}
		else if (isStandardVR())
		{
			EntityManager.MaxNumberOfLightsWithShadows = 8;
			RenderingManager.setQualityLevel("High");
		}
		else if (isMobileHMD())
		{
			EntityManager.MaxNumberOfLightsWithShadows = 2;
			RenderingManager.setQualityLevel("Medium");
		}
		else if (GetClientType() == ClientType.NORMAL_3D)
		{
			EntityManager.MaxNumberOfLightsWithShadows = PC_NUMBER_OF_LIGHTS_WITH_SHADOWS_DEFERRED;

			string renderingLevel = "Ultra";
			// On flagged hardware the desktop falls back to the forward-path light count, the Low
			// level and no reflections.
			if (intelWarning)
			{
				renderingLevel = "Low";
				EntityManager.MaxNumberOfLightsWithShadows = PC_NUMBER_OF_LIGHTS_WITH_SHADOWS_FORWARD;
				RenderingManager.Instance.setReflectionsEnabled(false);
			}
			RenderingManager.setQualityLevel(renderingLevel);
		}

		if (instance != null)
		{
			// The rest of the work waits for a main camera to exist and runs only when an instance
			// has woken to host the coroutine.
			instance.StartCoroutine(instance.setupClientAfterCamera(clientType));
		}

		if (Settings.connectDirectlyToICE)
		{
			ConnectionManager.doConnect = true;
		}

		// Controller headsets apply stored calibration. The rotation is a Y-axis angle, and the
		// offset is stored as "x,z" in invariant culture: "0.5,-1.25" moves the calibration object
		// by (0.5, 0, -1.25). An offset that does not split into exactly two parts is ignored.
		if ((GetClientType() == ClientType.OCULUS_RIFT || GetClientType() == ClientType.STEAMVR || GetClientType() == ClientType.ANDROID_VR))
		{
			if (PlayerPrefs.HasKey(HandControllerInput.CALIBRATION_ROTATION_ANGLE))
			{
				string angle = PlayerPrefs.GetString(HandControllerInput.CALIBRATION_ROTATION_ANGLE);
				EntityManager.Instance.getCamCalibrateToWSObject().transform.Rotate(new Vector3(0, float.Parse(angle), 0));
			}
			if (PlayerPrefs.HasKey(HandControllerInput.CALIBRATION_OFFSET))
			{
				string[] offset = PlayerPrefs.GetString(HandControllerInput.CALIBRATION_OFFSET).Split(',');
				if (offset.Length == 2)
				{
					EntityManager.Instance.getCamCalibrateToWSObject().transform.Translate(new Vector3(float.Parse(offset[0], System.Globalization.CultureInfo.InvariantCulture), 0, float.Parse(offset[1], System.Globalization.CultureInfo.InvariantCulture)));
				}
			}
		}
    }

    /// <summary>
    /// Does nothing unless intelWarning is set. A direct connection with two or more ';'-separated
    /// entries in Settings.videoCards is treated as the wrong card in use; otherwise the card is
    /// treated as too weak.
    /// </summary>
    internal static void informUserAboutIntelProblems()
	{
		if (intelWarning)
		{
			string[] videoCards = null;
			if (Settings.connectDirectlyToICE)
			{
				videoCards = Settings.videoCards.Split(';');
			}
			bool multipleCards = false;
			if (videoCards != null && videoCards.Length >= 2)
			{
				multipleCards = true;
			}

			if (multipleCards)
			{
				Debug.Log("Multiple Graphics Cards Detected, but using the wrong one!");
				Debug.Log("videoCards = " + Settings.videoCards);
			}

			bool showErrorDialog = true;

			if(Settings.connectDirectlyToICE && !multipleCards)
			{
				// Only a directly connected single-card client can suppress the dialog. A stored
				// value that is not a valid bool makes TryParse return false, and that also
				// suppresses it.
				bool.TryParse(PlayerPrefs.GetString("SHOW_HORSEPOWER_DIALOG_2020_02_05", "true"), out showErrorDialog);
			}

			if (showErrorDialog && DesktopUI.Instance != null)
			{
				ContinueClicked = false;
				CloseClicked = false;

				string messageText = "The graphics card installed in this computer is not powerful enough to run all the features of IxvoVo.  It is recommended to upgrade your machine or use a different device.";

				if (Settings.connectDirectlyToICE)
				{
					if (!multipleCards)
					{
						messageText = "The graphics card installed in this computer is not powerful enough to run all the features of ICE 3D.  We suggest switching to Legacy 3D by:\n" +
							"   - Click 'Open Application Settings' below\n" +
							"   - Select '3D Settings' and check 'Use Legacy 3D (restart required)'\n" +
							"   - Restart ICE.\n";
					}
					else
					{
						messageText = "You are not configured to run the correct graphics card for ZENBEVIO.  We suggest opening your graphics card control panel software and:\n" +
							"   - Turn on 'High Performance' graphics for all applications (or just ZENBEVIO.exe).\n" +
							"   - Turn off low power mode.\n" +
							"   - Restart ICE.  Contact ICE support for help.\n";
					}
				}

				TwoButtonDialog dialog = Settings.connectDirectlyToICE ? DesktopUI.Instance.ZENBEVIOTwoButtonDialog : DesktopUI.Instance.IxvoVoTwoButtonDialog;
				float oldWidth = dialog.SecondButton.GetComponent<RectTransform>().rect.width;
				// The second button is widened to 300 for this dialog. Both button callbacks put
				// the saved width back.
				dialog.SecondButton.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, 300);

				dialog.Show(multipleCards ? "3D Graphics Hardware Error" : "3D Graphics Hardware Issue",
				messageText,
				() =>
				{
					ContinueClicked = true;
					dialog.SecondButton.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, oldWidth);
				},
				() =>
				{
					CloseClicked = true;
					dialog.SecondButton.GetComponent<RectTransform>().SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, oldWidth);

					// The second button either asks the host application to open its settings or,
					// in every other case, quits.
					if (Settings.connectDirectlyToICE && !multipleCards)
					{
						var cmd = ConnectionManager.Instance.getCommand(typeof(UnigineApp.Messaging.Command.Invoker.ExecuteMenuCommandInvoker))
						as UnigineApp.Messaging.Command.Invoker.ExecuteMenuCommandInvoker;
						if (cmd != null)
						{
							cmd.sendCommand("Application Settings...");
						}
					}
					else
					{
						Debug.Log("User chose to quit because not enough horse power.");
						exit();
					}
				},
				Settings.connectDirectlyToICE ? (multipleCards ? "Ignore" : "Continue") : "CONTINUE",
				Settings.connectDirectlyToICE ? (multipleCards ? "Close" : "Open Application Settings") : "CLOSE", !multipleCards && Settings.connectDirectlyToICE,
				false,
				() =>
				{
					// This callback runs with the dialog's closing. The dialog is switched off for
					// later runs only if the user pressed Continue in the direct single-card case.
					if (!multipleCards && Settings.connectDirectlyToICE && ContinueClicked)
					{
						PlayerPrefs.SetString("SHOW_HORSEPOWER_DIALOG_2020_02_05", "false");
						PlayerPrefs.Save();
					}
				},
				null,
				true);
			}
		}
	}

	/// <summary>
	/// Switches input from the curved-UI module to the standalone module, which desktop and
	/// compositing clients use.
	/// </summary>
	private static void enableEventSystem()
	{
		instance.EventSystem.SetActive(true);
		instance.EventSystem.GetComponent<CurvedUIInputModule>().enabled = false;
		instance.EventSystem.GetComponent<UnityEngine.EventSystems.StandaloneInputModule>().enabled = true;
	}

	/// <summary>
	/// Sends the settings menu command when the command exists, waits five seconds so it can be
	/// delivered, then quits.
	/// </summary>
	IEnumerator sendCommandAndClose()
	{
		var cmd = ConnectionManager.Instance.getCommand(typeof(UnigineApp.Messaging.Command.Invoker.ExecuteMenuCommandInvoker))
		as UnigineApp.Messaging.Command.Invoker.ExecuteMenuCommandInvoker;
		if (cmd != null)
		{
			cmd.sendCommand("3D Settings...");
		}

		yield return new WaitForSeconds(5.0f);
		exit();
	}

	private static void exit()
	{
		Debug.Log("exit called.");
		Application.Quit();
	}

	/// <summary>
	/// Toggles both the volume's GameObject and the component, and relies on PPVolumeChooser having
	/// been found in Awake.
	/// </summary>
	public static void enablePostProcessing(bool value)
	{
		if(PPVolumeChooser.currentVolume != null)
		{
			PPVolumeChooser.currentVolume.gameObject.SetActive(value);
			PPVolumeChooser.currentVolume.enabled = value;
		}
	}

	/// <summary>
	/// Waits 0.2 s and then one frame at a time until Camera.main exists, because the hierarchy and
	/// sky setup need the live camera.
	/// </summary>
	IEnumerator setupClientAfterCamera(ClientType clientType)
	{
		yield return new WaitForSeconds(0.2f);
		while (Camera.main == null)
		{
			yield return null;
		}

		Calibration.Instance.setupCameraHierarchy();

		if (clientType == ClientType.OCULUS_RIFT
			|| clientType == ClientType.RIFT_OPTITRACK
			|| clientType == ClientType.STEAMVR
			|| clientType == ClientType.WMR)
		{
			// Desktop-class VR and WMR get the VR sky variant with single-pass turned off, bound
			// to the camera that the headset actually renders with.
			GameObject enviroStandardVR = Instantiate(EnvironmentManager.Instance.EnviroStandardVR, EnviroSkyMgr.instance.transform);

			EnviroSkyMgr.instance.enviroHDInstance = enviroStandardVR.GetComponent<EnviroSky>();
			EnviroSkyMgr.instance.enviroHDInstance.singlePassVR = false;

			if(isOculusClient())
			{
				// The rig's eye cameras are found by name. The left eye drives the sky and the
				// right eye gets an additional-camera component so both eyes render it.
				GameObject[] eyes = new GameObject[3];
				foreach (Camera c in getMainCamera().transform.parent.GetComponentsInChildren<Camera>())
				{
					if (c.gameObject.name.Equals("LeftEyeAnchor"))
					{
						eyes[0] = c.gameObject;
					}
					else if (c.gameObject.name.Equals("RightEyeAnchor"))
					{
						eyes[1] = c.gameObject;
					}
					else if (c.gameObject.name.Equals("CenterEyeAnchor"))
					{
						eyes[2] = c.gameObject;
					}
				}

				EnviroSkyMgr.instance.enviroHDInstance.Player = instance.riftCamParent;
				EnviroSkyMgr.instance.enviroHDInstance.PlayerCamera = eyes[0].GetComponent<Camera>();
				eyes[1].AddComponent<EnviroAdditionalCamera>();
			}
			else
			{
				EnviroSkyMgr.instance.enviroHDInstance.Player = getMainCamera();
				EnviroSkyMgr.instance.enviroHDInstance.PlayerCamera = getMainCamera().GetComponent<Camera>();
			}

			EnviroSkyMgr.instance.ActivateHDInstance();

			if (isOculusClient() || clientType == ClientType.STEAMVR)
			{
				EnviroSkyMgr.instance.useDistanceBlur = false;
				EnviroSkyMgr.instance.useVolumeClouds = false;
			}

			EnviroSkyMgr.instance.SetAutoWeatherUpdates(false);
			EnviroSkyMgr.instance.useVolumeLighting = false;

			setupInteriorVolumes();

			// The desktop UI is hidden for Rift and SteamVR headsets, but not for WMR.
			if(clientType == ClientType.OCULUS_RIFT || clientType == ClientType.RIFT_OPTITRACK || clientType == ClientType.STEAMVR)
			{
				DesktopUI.Instance.gameObject.SetActive(false);
			}

			if(clientType == ClientType.STEAMVR)
			{
				if (ViveCameraRig.GetComponent<SteamVR_PlayArea>() != null)
				{
					ViveCameraRig.GetComponent<SteamVR_PlayArea>().enabled = false;
				}
			}
		}

		// A direct desktop connection uses the classic style on a solid grey background with no
		// ambient light. Any other direct client keeps its current style, and a client that does
		// not connect directly gets the reveal style with the faster performance preset.
		if (Settings.connectDirectlyToICE && GetClientType() == ClientType.NORMAL_3D)
		{
			RenderingManager.Instance.set3dStyleInternal(RenderingManager.Styles3DEnum.CLASSIC, true, false, false);

			EntityManager.Instance.updateBackgroundChoice(EntityManager.BackgroundPaintType.SOLID_COLOR, new Color(0.2f, 0.2f, 0.2f));
			RenderingManager.Instance.turnOffAmbientLighting();
		}
		else if (!Settings.connectDirectlyToICE)
		{
            RenderingManager.set3dStyle(RenderingManager.Styles3DEnum.REVEAL);
			PerformanceOptionsUI.changeToBetterPerformancePreset();
		}

		RenderingManager.UpdateBeautifyEffect();

        if (EnviroSkyMgr.instance != null)
        {
            EnviroSkyMgr.instance.DeactivateHDInstance();
        }

    }

    /// <summary>
    /// Adds a new interior zone component to the sound manager's object on each call. Weather and
    /// ambient audio are set on it.
    /// </summary>
    private static void setupInteriorVolumes()
	{
		EnviroInterior myInterior = SoundManager.Instance.gameObject.AddComponent<EnviroInterior>();
		myInterior.weatherEffects = true;
		myInterior.ambientAudio = true;
		myInterior.ambientVolume = -1.0f;
		myInterior.weatherAudio = true;
		myInterior.weatherVolume = -0.95f;
		myInterior.zoneTriggerType = EnviroInterior.ZoneTriggerType.Zone;
	}

	/// <summary>
	/// Maltese records whether the distance limit is on. The backup fields keep the camera and fog
	/// values from before the first time it was turned on.
	/// </summary>
	internal static bool Maltese = false;
	internal static float MalteseLimitDistance = 7.0f;
	private static bool madeLimitedDistanceBackups = false;
	private static float backupFarClipPlane;
	private static CameraClearFlags backupClearFlags;
	private static Color backupBackgroundColor;
	private static float backupFogStart;
	private static float backupFogEnd;
	private static Color backupFogColor;

	/// <summary>
	/// Turning the limit on from off saves the current camera and fog values first. Turning it on
	/// again only changes the distance. With limitDistance 7, the far clip is 7 and fog runs from
	/// 6.3 to 7 in the same colour as the cleared background, so the cut-off blends in.
	/// </summary>
	internal static void setupLimitingDistance(bool enabled, float limitDistance)
	{
		bool firstBackup = false;
		if (enabled && !Maltese)
		{
			firstBackup = true;
		}
		Maltese = enabled;

		List<Camera> cameras = ClientChooser.getMainCameras();
		if (Maltese)
		{
			foreach (Camera cam in cameras)
			{
				if(firstBackup)
				{
					backupFarClipPlane = cam.farClipPlane;
					backupClearFlags = cam.clearFlags;
					backupBackgroundColor = cam.backgroundColor;
				}

				cam.farClipPlane = limitDistance;
				cam.clearFlags = CameraClearFlags.SolidColor;
				cam.backgroundColor = new Color(151f / 255f, 203f / 255f, 234.0f / 255f);
			}
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.Linear;

			if (firstBackup)
			{
				backupFogStart = RenderSettings.fogStartDistance;
				backupFogEnd = RenderSettings.fogEndDistance;
				backupFogColor = RenderSettings.fogColor;

				madeLimitedDistanceBackups = true;
			}

			RenderSettings.fogStartDistance = limitDistance * 0.9f;
			RenderSettings.fogEndDistance = limitDistance;
			RenderSettings.fogColor = new Color(151f / 255f, 203f / 255f, 234.0f / 255f);
		}
		else if(madeLimitedDistanceBackups)
		{
			foreach (Camera cam in cameras)
			{
				cam.farClipPlane = backupFarClipPlane;
				cam.clearFlags = backupClearFlags;
				cam.backgroundColor = backupBackgroundColor;
			}
			RenderSettings.fog = true;
			RenderSettings.fogMode = FogMode.Linear;

			RenderSettings.fogStartDistance = backupFogStart;
			RenderSettings.fogEndDistance = backupFogEnd;
			RenderSettings.fogColor = backupFogColor;
		}
	}

	/// <summary>
	/// True for desktop-class headset types; ANDROID_VR counts as mobile instead.
	/// </summary>
	internal static bool isStandardVR()
	{
		return (GetClientType() == ClientType.OCULUS_RIFT || GetClientType() == ClientType.RIFT_OPTITRACK || GetClientType() == ClientType.STEAMVR);
	}

	internal static bool isMobileHMD()
	{
		return (GetClientType() == ClientType.ANDROID_VR);
	}

	/// <summary>
	/// No ClientType is a CAVE or a universal (cluster) client, so both are always false.
	/// </summary>
	internal static bool isCAVE()
	{
		return false;
	}

	internal static bool isUniversalClient()
	{
		return false;
	}

	/// <summary>
	/// With withControllersOnly set, HoloLens is left out, and only the controller-capable headset
	/// types remain.
	/// </summary>
	internal static bool isHMD(bool withControllersOnly = false)
	{
		return (isStandardVR()
			|| GetClientType() == ClientType.WMR
			|| (!withControllersOnly && GetClientType() == ClientType.HOLOLENS)
			|| isMobileHMD());
	}

	/// <summary>
	/// True for both Rift types and ANDROID_VR. These share the rig whose eye-position camera
	/// getMainCamera returns.
	/// </summary>
	internal static bool isOculusClient(bool handsRequired = false)
	{
		return (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT
				|| ClientChooser.GetClientType() == ClientChooser.ClientType.RIFT_OPTITRACK
				|| ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR
				);
	}

	internal static bool isWindowedARClient()
	{
		return (ClientChooser.GetClientType() == ClientChooser.ClientType.IOS
				|| ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_AR);
	}

	/// <summary>
	/// Picks the Rift eye-position camera for Oculus-style clients and the scene camera otherwise.
	/// The gaze, input, UI, reticle and tracking-reset components on it are switched off on each
	/// call, while the shared VRCameraUI object follows the argument.
	/// </summary>
	private static void setVRCameraComponentsEnabled(bool enabled)
	{
		GameObject mainCamera = camera;
		if (isOculusClient())
		{
			mainCamera = instance.riftEyePositionCam;
		}

		if (mainCamera != null)
		{
			VREyeRaycaster eyeRaycaster = mainCamera.GetComponent<VREyeRaycaster>();
			if (eyeRaycaster != null)
			{
				eyeRaycaster.enabled = false;
			}

			VRInput input = mainCamera.GetComponent<VRInput>();
			if (input != null)
			{
				input.enabled = false;
			}

			VRCameraUI ui = mainCamera.GetComponent<VRCameraUI>();
			if (ui != null)
			{
				ui.enabled = false;
			}

			Reticle reticle = mainCamera.GetComponent<Reticle>();
			if (reticle != null)
			{
				reticle.enabled = false;
			}

			VRTrackingReset trackingReset = mainCamera.GetComponent<VRTrackingReset>();
			if (trackingReset != null)
			{
				trackingReset.enabled = false;
			}

            if (vrCameraUI != null)
            {
                vrCameraUI.SetActive(enabled);
            }
		}
	}

	// Use this for initialization
	void Start()
	{
		Debug.Log(this.gameObject.name + " started.");
	}

	/// <summary>
	/// Saves a non-empty address and the height override, or "0" when the override is empty, before
	/// connecting. The scene's "RelayToggle" decides whether to connect through the relay server or
	/// directly.
	/// </summary>
	public void onConnectClicked(string ipaddress, string heightOverride)
	{
		Debug.Log("ClientChooser on Connect Clicked");

		GameObject relayToggle = GameObject.Find("RelayToggle");

		if (uiCanvas != null)
		{
			uiCanvas.SetActive(false);
		}

		if (ipaddress != null && ipaddress.Length > 0)
		{
			PlayerPrefs.SetString(PLAYER_PREFS_ICE_IP_ADDRESS, ipaddress);
		}
		if (heightOverride != null && heightOverride.Length > 0)
		{
			PlayerPrefs.SetString(PLAYER_PREFS_HEIGHT, heightOverride);
		}
		else
		{
			PlayerPrefs.SetString(PLAYER_PREFS_HEIGHT, "0");
		}
		PlayerPrefs.Save();

		if (relayToggle.GetComponent<UnityEngine.UI.Toggle>().isOn)
		{
			ConnectionManager.Instance.ConnectToRelayServer(ipaddress);
		}
		else
		{
			ConnectionManager.Instance.ConnectToIce(ipaddress);
		}
	}

	/// <summary>
	/// Polls every 0.1 s until telemetry has stopped, then raises the flag. Update picks it up on
	/// the next frame and starts discovery from there.
	/// </summary>
	public IEnumerator switchToDiscovery()
	{
		while (!Multiplayer.MultiplayerManager.Instance.telemetryIsStopped)
		{
			yield return new WaitForSeconds(0.1f);
		}

		obtainIPAddressFromDiscovery = true;
	}

	internal static bool obtainIPAddressFromDiscovery = false;
	internal static bool multicastNotWorkingTrySomethingElse = false;

	// Update is called once per frame
	void Update()
	{
		// Each request flag is cleared before it is acted on, so each request is handled once.
		if (multicastNotWorkingTrySomethingElse)
		{
			multicastNotWorkingTrySomethingElse = false;
			Debug.Log("Multicast not working, try something else.");

			ConnectionManager.Instance.stopListeningForMulticast();
            ConnectionManager.doConnect = true;
		}

		if (obtainIPAddressFromDiscovery)
		{
			obtainIPAddressFromDiscovery = false;

			ConnectionManager.Instance.DoServerDiscovery();

			ConnectionManager.Instance.DoBrokerDiscovery();
			UserInteractionManager.Instance.reconnectClicked = false;

			ApplicationUIState.setUIState(UIState.Discovery);
		}

		if (HMDUIManager.Instance != null)
		{
			// If both HMD flags are set in the same frame, the auto-connect request wins and the
			// user-entry request waits for a later frame.
			if (HMDUIManager.obtainIPAddressAndConnect)
			{
				HMDUIManager.obtainIPAddressAndConnect = false;

				ApplicationUIState.setUIState(UIState.AutoConnectToIPInProperties);
			}
			else if (HMDUIManager.obtainIPAddressFromUser)
			{
				HMDUIManager.obtainIPAddressFromUser = false;

				ApplicationUIState.setUIState(UIState.EnterExperienceCode);
			}
		}
	}

	// Methods
	public void OpenWindow()
	{
	    showWindow = true;
	}
	
	public void CloseWindow()
	{
	    showWindow = false;
	}

	/// <summary>
	/// Shadow-light budgets for the desktop spectator: the deferred value by default, and the
	/// forward value when intelWarning is set.
	/// </summary>
	public const int PC_NUMBER_OF_LIGHTS_WITH_SHADOWS_DEFERRED = 39;
	public const int PC_NUMBER_OF_LIGHTS_WITH_SHADOWS_FORWARD = 8;
}
