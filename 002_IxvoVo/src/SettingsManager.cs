/*
 * Loads startup configuration for a Unity app and applies it to the static Settings,
 * ConnectionManager and scene objects. Start builds a layered result: PlayerPrefs values first,
 * then properties.txt (with nested include files), then the saved camera calibration, then
 * reflection-based overrides on scene components and shader properties, and finally command-line
 * flags, each layer overriding the previous one. After that it picks the client mode or UI state
 * from the executable name and flags, and may start a background thread that quits the app. The
 * static Get*Value helpers turn the string dictionary into typed values, falling back to a default
 * when a key is missing. Win32 calls through user32 use a window handle captured in Start to
 * retitle the window and bring it to the foreground.
 */
using System.Runtime.InteropServices;
using System.IO;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;
using IxvoVo;
using IxvoVo.Multiplayer;
using System.Text;
using ZENBEVIO.UI;
using System.Threading;
using System.IO.Pipes;

public class SettingsManager : MonoBehaviour
{
    public static string lastTitle = "";

    /// <summary>
    /// Set in Awake. FindTextureByName reads textures through this reference, so texture lookups
    /// need Awake to have run first.
    /// </summary>
    public static SettingsManager Instance;

    public GameObject compositing;
    public GameObject visualizer;
    public GameObject visualizer2DCamera;
    /// <summary>
    /// Not read or written anywhere in this class; Unity components elsewhere may toggle it.
    /// </summary>
    public bool VideoRecorderModeActive { get; set; }

    private const string CAMERA_SETTINGS_FILE = "CameraSettings.txt";
    /// <summary>
    /// Parsed contents of properties.txt, filled by ReadFromPropertiesFile. Start later hands it to
    /// the two reflection passes, which act on the keys starting with % and $.
    /// </summary>
    private Dictionary<string, string> settingsData;
    /// <summary>
    /// Start runs the reflection passes only while this flag is false.
    /// </summary>
    private bool processedSettingsData;

    /// <summary>
    /// Lookup table for Texture-typed shader overrides. FindTextureByName matches entries by name,
    /// ignoring case.
    /// </summary>
    public Texture2D[] texturesAccessibleToSettingsManager;

    public UnityEngine.PostProcessing.PostProcessingProfile SimplePostProcessingProfile;

    /// <summary>
    /// Win32 message and flag values named for the window-icon calls made through SendMessage and
    /// LoadImage.
    /// </summary>
    private const int WM_SETICON = 0x0080; private const int LR_LOADFROMFILE = 16; const int ICON_SMALL = 0; const int ICON_BIG = 1;

    [DllImport("user32.dll")]
    public static extern bool SetWindowText(IntPtr hwnd, string lpString);

    [DllImport("user32.dll")]
    public static extern IntPtr FindWindow(string className, string windowName);

    [DllImport("user32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern IntPtr LoadImage(IntPtr hinst, string lpszName, uint uType, int cxDesired, int cyDesired, uint fuLoad);

    [DllImport("user32.dll")]
    public static extern int SendMessage(IntPtr hwnd, int message, int wParam, IntPtr lParam);

    [DllImport("user32.dll")]
    private static extern uint GetActiveWindow();

    /// <summary>
    /// Captured once in Start from GetActiveWindow. bringWindowToForeground and updateTitleOfWindow
    /// pass it to user32.
    /// </summary>
    public static IntPtr unityWindowHandle;

    [DllImport("user32.dll")]
    private static extern bool SetForegroundWindow(IntPtr hWnd);

    public const string IXVOVO_STRING = "IxvoVo";
    public const string VR_STR = "VR";
    public const string DESKTOP_STR = "Connect";
    public const string ICE_STR = "ICE";
    public const string THREE_D_STR = "3D";
    public const string EXE_EXT_STR = ".exe";

    /// <summary>
    /// Built from the pieces above, for example IXVOVO_EXE_STRING is "IxvoVo Connect.exe" and
    /// ICE_3D_EXE_STRING is "ICE3D.exe". Start compares these against args[0], the executable path.
    /// </summary>
    public const string IXVOVO_EXE_STRING = IXVOVO_STRING + " " + DESKTOP_STR + EXE_EXT_STR;
    public const string ICE_VR_EXE_STRING = ICE_STR + VR_STR + EXE_EXT_STR;
    public const string ICE_3D_EXE_STRING = ICE_STR + THREE_D_STR + EXE_EXT_STR;

    /// <summary>
    /// Same pieces with a space and no extension, e.g. "ICE 3D", used as window titles rather than
    /// file names.
    /// </summary>
    public const string IXVOVO_APP_WINDOW_STRING = IXVOVO_STRING + " " + DESKTOP_STR;
    public const string ICE_VR_APP_WINDOW_STRING = ICE_STR + " " + VR_STR;
    public const string ICE_3D_APP_WINDOW_STRING = ICE_STR + " " + THREE_D_STR;

    /// <summary>
    /// PlayerPrefs key, not a URL. Its stored value is one of "PROD", "DEV", "LAB" or "BETA";
    /// ReadFromPropertiesFile maps that to a hub address.
    /// </summary>
    internal const string DEFAULT_HUB_URL = "PREFS_DEFAULT_HUB";

    /// <summary>
    /// Unity runs every Awake before any Start, so Instance and these defaults exist before this or
    /// other scripts reach Start.
    /// </summary>
    void Awake()
    {
        Debug.Log(this.gameObject.name + " awake. 1 of 2");
        Instance = this;
        Settings.ClientCalibrationMode = "FFA";
        Settings.IceFileName = "untitled";
        Debug.Log(this.gameObject.name + " awake. 2 of 2");
    }

    void Start()
    {
        Debug.Log(this.gameObject.name + " started. 1 of 2");
        Debug.Log("Version=1.0.0");
        // PlayerPrefs values loaded here only act as defaults: ReadFromPropertiesFile runs later
        // and overrides trackingAreaName, avatarChoice and isHost when properties.txt has those
        // keys.
        Settings.setTrackingAreaName(PlayerPrefs.GetString(MultiplayerManager.LAST_TRACKING_AREA, "My Own Unique Location"));
        Debug.Log("trackingAreaName (preferences)=" + Settings.getTrackingAreaName());

        Settings.avatarChoiceString = PlayerPrefs.GetString(MultiplayerManager.PLAYER_PREFS_AVATAR_CHOICE, Settings.avatarChoiceString);
        Debug.Log("saved avatar choice=" + Settings.avatarChoiceString);
        
        // Any stored nonzero int counts as host; a missing key gives 0, so not host.
        Settings.isHost = PlayerPrefs.GetInt(MultiplayerManager.PLAYER_PREFS_IS_HOST, 0) == 0 ? false : true;

        // args[0] is the executable path. The checks below use it to tell which launcher started
        // the process.
        String[] args = Environment.GetCommandLineArgs();
        if (args != null && args.Length > 0)
        {
            if (args[0].Contains(IXVOVO_EXE_STRING) || args[0].Contains(ICE_VR_EXE_STRING))
            {
                // If the executable is named IxvoVo Connect.exe or ICEVR.exe, force it to USER_CHOOSES mode.
                // This way the person can still use the command line flags to specify the client mode on the .exe explicitly if desired.
                Settings.clientMode = ClientChooser.ClientType.USER_CHOOSES;
            }
        }

        // Relative path, so it resolves against the process working directory. This must run
        // before the command-line loop so that flags can override file values.
        ReadFromPropertiesFile("properties.txt");
        // Reads the calibration file in the application-data folder. A missing file leaves the
        // current calibration values unchanged.
        ReadCameraParameters(GetCameraSettingsFile());

        if (!processedSettingsData)
        {
            // Both passes look up scene objects by name, so the named objects must already exist
            // in the loaded scene when Start runs.
            ReadGameObjectProperties(settingsData);
            ReadGameObjectShaderProperties(settingsData);
            processedSettingsData = false;
        }

        // Cleared only when the VR executable runs without a headset. That case skips setupClient
        // further down.
        bool isICEVrClientMode = true;

        // Command line arguments will override properties from the settings file.
        for (int i = 0; i < args.Length - 1; i++)
        {
            if (args[i].StartsWith("-"))
            {
                Debug.Log("command line arg: "+args[i] + " = " + args[i + 1]);
            }
            if (args[i].Equals("-clientMode"))
            {
                // Enum.Parse on ClientType is case-sensitive here, e.g. "-clientMode NORMAL_3D".
                // An unknown name throws ArgumentException. Choosing a mode on the command line
                // also turns off GUI selection.
                Settings.clientMode = (ClientChooser.ClientType)Enum.Parse(ClientChooser.ClientType.NORMAL_3D.GetType(), args[i + 1]);
                Settings.useGUIToSelectMode = false;
            }
            else if (args[i].Equals("-ip"))
            {
                ConnectionManager.IceIPAddress = args[i + 1];
            }
            else if (args[i].Equals("-port"))
            {
                // Int32.Parse throws FormatException for non-numeric text, e.g. "-port abc".
                ConnectionManager.IcePort = Int32.Parse(args[i + 1]);
            }
            else if (args[i].Equals("-direct"))    // START UP DIRECTLY IN 3D MODE
            {
                // Boolean.Parse accepts only "true" or "false", ignoring case. Any other text
                // throws FormatException.
                Settings.connectDirectlyToICE = Boolean.Parse(args[i+1]);
                if (Settings.connectDirectlyToICE)  // 3D mode!
                {
                    // Changing serviceName changes the window title, so the title is refreshed
                    // right away.
                    ConnectionManager.serviceName = "ZENBEVIO_WINDOW";
                    Debug.Log("serviceName=" + ConnectionManager.serviceName);
                    ApplicationUIState.UpdateWindowTitle();

                    if (args[0].Contains(ICE_3D_EXE_STRING))
                    {
                        // Only the ICE_3D executable shows the 3D menu here. The properties-file
                        // path at the end of ReadFromPropertiesFile shows it for any executable.
                        DesktopUI.Instance.show3dMenu();
                    }
                }
                    
            }
            else if (args[i].Equals("-demosAndShows"))
            {
                Settings.demosAndShows = Boolean.Parse(args[i + 1]);
            }    
        }

        // ZENBEVIO started without -direct true is treated as not launched by ICE. It enters
        // IntendToQuit and the background thread ends the process.
        if (args[0].Contains(ICE_3D_EXE_STRING) && !Settings.connectDirectlyToICE)
        {
            // The UI is moved to IntendToQuit first, so the app stops normal flow while the thread
            // waits. IsBackground keeps that thread from holding the process open.
            ApplicationUIState.setUIState(UIState.IntendToQuit);
            new Thread(tellIceToLaunch)
                    { Name = "background tell ice", IsBackground = true }
                .Start();
        }

        if (args[0].Contains(ICE_VR_EXE_STRING) && !VRUtilities.isVRDeviceConnectedAndPresent())
        {
            // NOT FORCING THE CLIENT MODE - the HMD is not plugged in and we don't have an ICE client yet.
            // Force 3D mode and show an error where the 3D mode GUI belongs and then quit.

            isICEVrClientMode = false;
            Settings.clientMode = ClientChooser.ClientType.NORMAL_3D;
            ApplicationUIState.showOKDialog("Error: Missing Headset", "ICE VR cannot detect or connect to an HMD headset.  Closing.", () => Application.Quit(), OKDialog.DialogVerticalPlacement.Centered);
        }

        // GetActiveWindow returns the active window of the calling thread. Start runs on Unity's
        // main thread, so this is the game window.
        unityWindowHandle = (System.IntPtr)GetActiveWindow();

        // When the GUI chooses the mode, this block is skipped and the UI state is left to the
        // rest of the app.
        if (!Settings.useGUIToSelectMode) // start up in a non-GUI based mode
        {
            if (Settings.connectDirectlyToICE || Settings.clientMode != ClientChooser.ClientType.USER_CHOOSES)
            {
                // Skipped when the VR executable found no headset, so the error dialog shown above
                // is not replaced by client setup.
                if (isICEVrClientMode)
                {
                    ClientChooser.setupClient(Settings.clientMode);
                }

                // forceClientMode is set only when properties.txt contained clientMode. A -direct
                // launch skips Discovery even then.
                if (Settings.forceClientMode && !Settings.connectDirectlyToICE)
                {
                    if (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D || ClientChooser.isHMD(false))
                    {
                        ApplicationUIState.setUIState(UIState.Discovery);
                    }
                }
            }
            else
            {
                // No fixed mode and no direct launch: XR is enabled and the user is shown the
                // client-choice screen.
                XRSettings.enabled = true;
                ApplicationUIState.setUIState(UIState.ClientChoice);
            }
        }

        // Runs again at the end because the client mode, the service name and the UI state may all
        // have changed above.
        ApplicationUIState.UpdateWindowTitle();

        Debug.Log(this.gameObject.name + " started. 2 of 2");
    }

    /// <summary>
    /// Runs on a background thread when ZENBEVIO is launched without -direct. It opens an outbound
    /// named pipe and, about 3 seconds later, quits the application.
    /// </summary>
    private void tellIceToLaunch()
    {
        // Measures how long the pipe has waited, for the 3000 ms limit in the loop below.
        System.Diagnostics.Stopwatch stopwatch = new System.Diagnostics.Stopwatch();
        stopwatch.Start();

        NamedPipeServerStream pipe = null;
        IAsyncResult connectFuture = null;

        try
        {
            // Single-instance, outbound-only pipe opened with the Asynchronous option.
            // BeginWaitForConnection needs that option to run without blocking.
            pipe = new NamedPipeServerStream("zenbevio_q0225", PipeDirection.Out, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous);
            if (pipe != null)
            {
                // Starts listening without blocking. pipeConnected has an empty body, so only the
                // polling loop below decides when to quit.
                connectFuture = pipe.BeginWaitForConnection(pipeConnected, this);
            }
        }
        catch (Exception e)
        {
            // If creating or listening fails, connectFuture stays null. The loop is then skipped
            // and the method goes straight to the final quit.
            Debug.LogError(e.Message);
        }

        // Polls every 500 ms. With a 500 ms sleep, about seven checks pass before elapsed time
        // exceeds 3000 ms and the shutdown branch runs.
        while (connectFuture != null && !connectFuture.CompletedSynchronously)
        {
            Debug.Log("Elapsed msec: " + stopwatch.ElapsedMilliseconds);
            if (stopwatch.ElapsedMilliseconds > 3000)
            {
                Debug.Log("Exiting ZENBEVIO because not launched by ICE.  ICE not running.");
                try
                {
                    if (pipe != null)
                    {
                        // The pipe is closed and dropped before quitting, so it is not left open
                        // while the app shuts down.
                        pipe.Close();
                        pipe.Dispose();
                        pipe = null;
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError(e.Message);
                    Debug.LogError(e.StackTrace);
                }

                Application.Quit();
                // Ends this thread right after requesting quit, so the loop does not keep polling
                // during shutdown.
                Thread.CurrentThread.Abort();
            }

            Thread.Sleep(500);
        }

        // Reached only when the loop condition fails: no pending wait (pipe setup failed) or a
        // wait that completed synchronously.
        Debug.Log("Exiting ZENBEVIO because not launched by ICE.  ICE told to restart ZENBEVIO.");
        if (pipe != null)
        {
            pipe.Close();
        }
        Application.Quit();
    }

    /// <summary>
    /// Completion callback for BeginWaitForConnection. Its body is empty, so nothing runs here when
    /// a client connects.
    /// </summary>
    private void pipeConnected(IAsyncResult ar)
    {

    }

    /// <summary>
    /// Uses the handle captured in Start. Called before Start, it passes a zero handle.
    /// </summary>
    internal void bringWindowToForeground()
    {
        SetForegroundWindow(unityWindowHandle);
    }

    internal void updateTitleOfWindow(string newTitle)
    {
        // Sets the native Win32 title directly, not through Unity, using the handle from Start.
        SetWindowText(unityWindowHandle, newTitle);
    }

    private static string GetCameraSettingsFile()
    {
        // Under the per-user application-data folder. Directory.CreateDirectory does nothing if
        // the folder exists, so both save and load can call this safely.
        string geishaFolder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + Path.DirectorySeparatorChar + "Geisha" + Path.DirectorySeparatorChar;
        Directory.CreateDirectory(geishaFolder);
        return geishaFolder + CAMERA_SETTINGS_FILE;
    }

    /// <summary>
    /// Each of the three objects is active exactly when doCompositing is true; a null reference is
    /// skipped.
    /// </summary>
    public void SetupCompositing()
    {
        if (compositing != null)
        {
            compositing.SetActive(Settings.doCompositing);
        }
        if (visualizer != null)
        {
            visualizer.SetActive(Settings.doCompositing);
        }
        if (visualizer2DCamera != null)
        {
            visualizer2DCamera.SetActive(Settings.doCompositing);
        }

        // Camera.allCameras lists only enabled cameras, so a disabled main camera keeps its clear
        // flags.
        Camera[] cameras = Camera.allCameras;
        foreach (Camera c in cameras)
        {
            if (c.tag.Equals("MainCamera"))
            {
                // With compositing off, the main camera's clear flags are left as they were;
                // nothing restores a skybox or solid color.
                if (Settings.doCompositing)
                {
                    // Required because in compositing mode we need the background to be transparent.
                    c.clearFlags = CameraClearFlags.Depth;
                }
            }
        }
    }

    /// <summary>
    /// Each Get*Value call passes the current Settings value as the default, so a key missing from
    /// the file keeps the PlayerPrefs or built-in value. Calls that pass a literal default instead
    /// (telemetrySourceType, externalTelemetrySource, skipToLayout, fullscreen,
    /// connectDirectlyToICE, headTrackingCastType) reset that setting whenever the key is absent.
    /// </summary>
    private void ReadFromPropertiesFile(string propertiesFile)
    {
        settingsData = ReadDictionaryFromPropertiesFile(propertiesFile);

        Settings.useTriangulationCalibration = GetBooleanValue(settingsData, "useTriangulationCalibration", Settings.useTriangulationCalibration);
        Settings.doCompositing = GetBooleanValue(settingsData, "doCompositing", Settings.doCompositing);

        Settings.ballMarkerRadius = GetFloatValue(settingsData, "ballMarkerRadius", Settings.ballMarkerRadius);
        Settings.avatarChoiceString = GetStringValue(settingsData, "avatarChoice", Settings.avatarChoiceString);
        Debug.Log("avatarChoice=" + Settings.avatarChoiceString);
        Settings.skeletonName = GetStringValue(settingsData, "skeletonName", Settings.skeletonName);
        Debug.Log("skeletonName="+ Settings.skeletonName);
        Settings.showConnectWithIPButton = GetBooleanValue(settingsData, "showConnectWithIPButton", Settings.showConnectWithIPButton);
        Debug.Log("showConnectWithIPButton=" + Settings.showConnectWithIPButton);

        Settings.setTrackingAreaName(GetStringValue(settingsData, "trackingAreaName", Settings.getTrackingAreaName()));
        Debug.Log("trackingAreaName (properties file)=" + Settings.getTrackingAreaName());

        Settings.selfRigidBodyId = GetIntValue(settingsData, "selfRigidBodyId", Settings.selfRigidBodyId);
        Debug.Log("selfRigidBodyId=" + Settings.selfRigidBodyId);
        Settings.selfTelemetryFromFlurry = GetBooleanValue(settingsData, "selfTelemetryFromFlurry", Settings.selfTelemetryFromFlurry);
        Debug.Log("selfTelemetryFromFlurry=" + Settings.selfTelemetryFromFlurry);

        Settings.ExperienceCode = GetIntValue(settingsData, "experienceCode", Settings.ExperienceCode);

        // The saved PlayerPrefs choice applies only when HubUrl is neither the production nor the
        // beta URL. An unrecognized saved value leaves it unchanged.
        if (!Settings.HubUrl.Equals(Settings.PROD_HUB_URL) && !Settings.HubUrl.Equals(Settings.BETA_HUB_URL))
        {
            if (PlayerPrefs.HasKey(DEFAULT_HUB_URL))
            {
                String savedDefaultHUB = PlayerPrefs.GetString(DEFAULT_HUB_URL, "PROD");
                if (savedDefaultHUB.Equals("PROD"))
                {
                    Settings.HubUrl = Settings.PROD_HUB_URL;
                }
                else if (savedDefaultHUB.Equals("DEV"))
                {
                    Settings.HubUrl = Settings.DEV_HUB_URL;
                }
                else if (savedDefaultHUB.Equals("LAB"))
                {
                    Settings.HubUrl = Settings.LAB_HUB_URL;
                }
                else if (savedDefaultHUB.Equals("BETA"))
                {
                    Settings.HubUrl = Settings.BETA_HUB_URL;
                }
            }
        }

        // Runs after the PlayerPrefs choice, so a hubUrl line in the file always wins over it.
        Settings.HubUrl = GetStringValue(settingsData, "hubUrl", Settings.HubUrl);
        Settings.AssetsUrl = GetStringValue(settingsData, "assetsUrl", Settings.AssetsUrl);
        Settings.LogsUrl = GetStringValue(settingsData, "logsUrl", Settings.LogsUrl);
        Debug.Log("experienceCode=" + Settings.ExperienceCode);

        Settings.AutomaticPublicExperience = GetBooleanValue(settingsData, "automaticallyUsePublic", Settings.AutomaticPublicExperience);
        Debug.Log("automaticallyUsePublic=" + Settings.AutomaticPublicExperience);
        // Never null: a missing or badly formatted value gives an empty array, so the Length check
        // below is safe.
        Settings.AutomaticExperienceCodes = GetIntArrayValue(settingsData, "automaticExperienceCodes");

        if (Settings.AutomaticExperienceCodes.Length > 0)
        {
            // Each code gets a trailing comma, e.g. codes 3 and 7 are appended as "3,7,".
            StringBuilder log = new StringBuilder("automaticExperienceCodes=");
            for (int i = 0; i < Settings.AutomaticExperienceCodes.Length; i++)
            {
                log.Append(Settings.AutomaticExperienceCodes[i]);
                log.Append(",");
            }
            Debug.Log("automaticExperienceCodes=" + log);
        }

        Settings.FakeCodeChance = GetFloatValue(settingsData, "fakeCodeChance", Settings.FakeCodeChance);
        Debug.Log("fakeCodeChance=" + Settings.FakeCodeChance);
        Settings.skipVivox = GetBooleanValue(settingsData, "skipVivox", Settings.skipVivox);

        Settings.MinConnectionTime = GetFloatValue(settingsData, "minConnectionTime", Settings.MinConnectionTime);
        Settings.MaxConnectionTime = GetFloatValue(settingsData, "maxConnectionTime", Settings.MaxConnectionTime);

        Settings.compositeMachineAvatarChoice = GetStringValue(settingsData, "compositeMachineAvatarChoice", Settings.compositeMachineAvatarChoice);

        Settings.useGUIToSelectMode = GetBooleanValue(settingsData, "useGuiToSelectMode", Settings.useGUIToSelectMode);
        Debug.Log("useGUIToSelectMode=" + Settings.useGUIToSelectMode);
        // Only an explicit clientMode line sets forceClientMode. Start reads that flag to decide
        // whether to enter Discovery.
        if (settingsData.ContainsKey("clientMode"))
        {
            Settings.clientMode = GetEnumValue(settingsData, "clientMode", Settings.clientMode);
            Settings.forceClientMode = true;
        }
        Debug.Log("clientMode=" + Settings.clientMode);

        Settings.telemetrySourceType = GetEnumValue(settingsData, "telemetrySourceType", IxvoVo.Multiplayer.TelemetrySourceType.LOCAL);
        Settings.externalTelemetrySource = GetStringValue(settingsData, "externalTelemetrySource", "");
        Settings.FlurryIdentifierOverride = GetIntValue(settingsData, "flurryID", (int)Settings.FlurryIdentifierOverride);
        Debug.Log("flurryID="+ Settings.FlurryIdentifierOverride);
        Settings.isHost = GetBooleanValue(settingsData, "isHost", Settings.isHost);
        Debug.Log("isHost=" + Settings.isHost);
        Settings.isLeftHanded = GetBooleanValue(settingsData, "isLeftHanded", Settings.isLeftHanded);
        Debug.Log("isLeftHanded=" + Settings.isLeftHanded);
        Settings.ignoreStageChanges = GetBooleanValue(settingsData, "ignoreStageChanges", Settings.ignoreStageChanges);
        Debug.Log("ignoreStageChanges=" + Settings.ignoreStageChanges);
        Settings.showChaperoneForSpectator = GetBooleanValue(settingsData, "showChaperoneForSpectator", Settings.showChaperoneForSpectator);
        Debug.Log("showChaperoneForSpectator=" + Settings.showChaperoneForSpectator);

        Settings.skipToLayout = GetStringValue(settingsData, "skipToLayout", "");
        Debug.Log("skipToLayout=" + Settings.skipToLayout);

        Settings.fullscreen = GetBooleanValue(settingsData, "fullscreen", false);
        Debug.Log("fullscreen=" + Settings.fullscreen);
        if (Settings.fullscreen)
        {
            // Fullscreen always uses 1920x1080, whatever the display's native resolution.
            Screen.SetResolution(1920, 1080, true);
        }

        ConnectionManager.serviceName = GetStringValue(settingsData, "serviceName", ConnectionManager.serviceName);
        Debug.Log("serviceName="+ ConnectionManager.serviceName);
        Settings.discoveryAddress = GetStringValue(settingsData, "discoveryAddress", Settings.discoveryAddress);

        // Default is false rather than the current value. A -direct flag on the command line,
        // parsed later in Start, can still change it.
        Settings.connectDirectlyToICE = GetBooleanValue(settingsData, "connectDirectlyToICE", false);
        Debug.Log("connectDirectlyToICE=" + Settings.connectDirectlyToICE);

        GameObject selfStreamingClientGameObject = FindGameObject("SelfStreamingClient");
        if (selfStreamingClientGameObject != null) {
            OptitrackStreamingClient optitrackStreamingClient = selfStreamingClientGameObject.GetComponent<OptitrackStreamingClient>();
            if (optitrackStreamingClient != null) {
                // Enum names are case-sensitive. A missing key sets Unicast and does not keep the
                // component's own setting.
                optitrackStreamingClient.ConnectionType = GetEnumValue<OptitrackStreamingClient.ClientConnectionType>(settingsData, "headTrackingCastType", OptitrackStreamingClient.ClientConnectionType.Unicast);
            }
        }

        if (Settings.connectDirectlyToICE)  // 3D mode!
        {
            // DesktopUI.Instance must already be set when Start runs, or this throws a
            // NullReferenceException.
            DesktopUI.Instance.show3dMenu();
        }
    }

    // Make recursive to find inactive GameObject
    // See: https://stackoverflow.com/questions/28760978/how-to-find-doesnt-find-inactive-gameobjects
    private GameObject FindGameObject(string name)
    {
        // GameObject.Find returns only active objects. The scan below through root objects and
        // their children also reaches inactive ones.
        GameObject foundObject = GameObject.Find(name);

        if (foundObject == null)
        {
            UnityEngine.SceneManagement.Scene activeScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            foreach (GameObject rootObj in activeScene.GetRootGameObjects())
            {
                // Only the active scene's roots are searched, so objects in other loaded scenes
                // are not found by this fallback.
                if (rootObj.name.Equals(name)) return rootObj;
                foundObject = FindGameObjectRecursive(rootObj, name);
                if (foundObject != null) return foundObject;
            }
        }

        return foundObject;
    }

    /// <summary>
    /// Depth-first search that returns the first match.
    /// </summary>
    private GameObject FindGameObjectRecursive(GameObject root, string name)
    {
        // GetComponentInChildren<Transform>(true) returns root's own Transform. Enumerating a
        // Transform yields its direct children, and recursion reaches deeper levels.
        foreach (Transform child in root.GetComponentInChildren<Transform>(true))
        {
            if (child.gameObject.name.Equals(name)) return child.gameObject;
            GameObject found = FindGameObjectRecursive(child.gameObject, name);
            if (found != null) return found;
        }
        return null;
    }

    /// <summary>
    /// Handles keys of the form %ObjectName:TypeName:memberName, e.g. "%Player:Mover:speed=2.5"
    /// sets speed to 2.5 on the Mover component of Player. A public field is used when one exists,
    /// otherwise a public property. Only int, string, float, bool and Vector3 are written; other
    /// types are skipped silently.
    /// </summary>
    private void ReadGameObjectProperties(Dictionary<string, string> data)
    {
        foreach (String key in data.Keys)
        {
            if (key.StartsWith("%"))
            {
                // Keys whose parts number anything other than three are skipped without a log
                // message, unlike the shader pass.
                String[] keyComponents = key.Substring(1).Split(':');
                if (keyComponents.Length == 3)
                {
                    String gameObjectName = keyComponents[0];
                    String fieldTypeName = keyComponents[1];
                    String fieldName = keyComponents[2];

                    GameObject gameObject = FindGameObject(gameObjectName);
                    if (gameObject != null)
                    {
                        // Type.GetType with a bare name finds only types in the calling assembly
                        // or mscorlib. Types elsewhere need an assembly-qualified name, and that
                        // name itself must not contain a colon.
                        Type fieldType = Type.GetType(fieldTypeName);
                        if (fieldType != null)
                        {
                            Component component = gameObject.GetComponent(fieldType);

                            System.Reflection.FieldInfo fi = fieldType.GetField(fieldName);
                            System.Reflection.PropertyInfo pi = fieldType.GetProperty(fieldName);

                            if (fi != null)
                            {
                                Type t = fi.FieldType;
                                if (t == typeof(int))
                                {
                                    fi.SetValue(component, GetIntValue(data, key, 0));
                                }
                                else if(t == typeof(string))
                                {
                                    fi.SetValue(component, GetStringValue(data, key, ""));
                                }
                                else if (t == typeof(float))
                                {
                                    fi.SetValue(component, GetFloatValue(data, key, 0));
                                }
                                else if (t == typeof(bool))
                                {
                                    fi.SetValue(component, GetBooleanValue(data, key, false));
                                }
                                else if ( t == typeof(Vector3))
                                {
                                    // The value is three comma-separated floats, e.g. "0,1.5,-2".
                                    // A different count leaves the member at Vector3.zero.
                                    fi.SetValue(component, GetVector3Value(data, key, Vector3.zero));
                                }
                            }
                            else if (pi != null)
                            {
                                Type t = pi.PropertyType;
                                if (t == typeof(int))
                                {
                                    pi.SetValue(component, GetIntValue(data, key, 0), null);
                                }
                                else if (t == typeof(string))
                                {
                                    pi.SetValue(component, GetStringValue(data, key, ""), null);
                                }
                                else if (t == typeof(float))
                                {
                                    pi.SetValue(component, GetFloatValue(data, key, 0f), null);
                                }
                                else if (t == typeof(bool))
                                {
                                    pi.SetValue(component, GetBooleanValue(data, key, false), null);
                                }
                                else if (t == typeof(Vector3))
                                {
                                    pi.SetValue(component, GetVector3Value(data, key, Vector3.zero), null);
                                }
                            }
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Handles keys of the form $ObjectName:type:shaderProperty and writes the value to the
    /// Renderer's material. Supported types are int, float, Vector4, Color and Texture; any other
    /// type is logged and skipped. A GameObject without a Renderer is skipped silently.
    /// </summary>
    private void ReadGameObjectShaderProperties(Dictionary<string, string> data)
    {
        foreach (String key in data.Keys)
        {
            if (key.StartsWith("$"))
            {
                String[] keyComponents = key.Substring(1).Split(':');
                if (keyComponents.Length == 3)
                {
                    String gameObjectName = keyComponents[0];
                    String fieldTypeName = keyComponents[1];
                    String fieldName = keyComponents[2];
                    GameObject gameObject = FindGameObject(gameObjectName);
                    if (gameObject != null)
                    {
                        Renderer r = gameObject.GetComponent<Renderer>();
                                
                        if (r != null)
                        {
                            if (fieldTypeName.Equals("int"))
                            {
                                // Renderer.material gives this renderer its own material instance,
                                // so the change does not affect other objects that share the
                                // asset.
                                r.material.SetInt(fieldName, GetIntValue(data, key, 0));
                            }
                            else if (fieldTypeName.Equals("float"))
                            {
                                r.material.SetFloat(fieldName, GetFloatValue(data, key, 0));
                            }
                            else if (fieldTypeName.Equals("Vector4"))
                            {
                                r.material.SetVector(fieldName, GetVector4Value(data, key, Vector4.zero));
                            }
                            else if (fieldTypeName.Equals("Color"))
                            {
                                // A Color takes four comma-separated floats as r,g,b,a, e.g.
                                // "1,0,0,1" for opaque red. Any other count gives transparent
                                // black.
                                Vector4 v = GetVector4Value(data, key, Vector4.zero);
                                Color c = new Color(v.x, v.y, v.z, v.w);
                                r.material.SetColor(fieldName, c);
                            }
                            else if (fieldTypeName.Equals("Texture"))
                            {
                                // The value names a texture in
                                // texturesAccessibleToSettingsManager. An unknown name returns
                                // null, which clears the slot.
                                Texture2D tex = GetTextureValue(data, key, null);
                                r.material.SetTexture(fieldName, tex);
                            }
                            else
                            {
                                Debug.Log("Field " + key + " is unsupported type of " + fieldTypeName);
                            }
                        }
                    } else
                    {
                        Debug.Log("GameObject "+gameObjectName+" not found, cannot set property.");
                    }
                } else
                {
                    Debug.Log("Property "+key+" in properties.txt file formatted incorrectly.  Should have format gameObjectName.typeName.fieldName=value");
                }
            }
        }
    }

    /// <summary>
    /// Parses key=value lines into a dictionary. A line is used only if it splits into exactly two
    /// parts, so lines with no '=' or with more than one '=' are dropped. Keys and values are not
    /// trimmed. Later lines overwrite earlier ones.
    /// </summary>
    public static Dictionary<string, string> ReadDictionaryFromPropertiesFile(string propertiesFile)
    {
        Dictionary<string, string> d = new Dictionary<string, string>();

        // A missing file gives an empty dictionary rather than an exception, so callers simply
        // fall back to their defaults.
        if (new FileInfo(propertiesFile).Exists)
        {
            string[] properties = File.ReadAllLines(propertiesFile);
            foreach (String property in properties)
            {
                String[] keyValue = property.Split('=');
                if (keyValue.Length == 2)
                {
                    // A '#' marks a comment only at the start of the key. Comment lines without
                    // exactly one '=' are already dropped by the split check.
                    if (!keyValue[0].StartsWith("#"))
                    {
                        if (keyValue[0].Equals("include", StringComparison.CurrentCultureIgnoreCase))
                        {
                            // include=path reads another file recursively and merges it at this
                            // point. Later lines in this file can override included keys, and
                            // included keys override earlier ones.
                            Dictionary<String, String> includedFile = ReadDictionaryFromPropertiesFile(keyValue[1]);
                            foreach (String k in includedFile.Keys)
                            {
                                if (d.ContainsKey(k))
                                {
                                    d[k] = includedFile[k];
                                }
                                else
                                {
                                    d.Add(k, includedFile[k]);
                                }
                            }
                        }
                        else
                        {

                            if (d.ContainsKey(keyValue[0]))
                            {
                                d[keyValue[0]] = keyValue[1];
                            }
                            else
                            {
                                d.Add(keyValue[0], keyValue[1]);
                            }
                        }    
                    }
                }
            }
        }

        return d;
    }

    /// <summary>
    /// "true" and "false" match in any case. Other text goes through GetIntValue, so "1" gives
    /// true, "0" gives false, and "yes" throws FormatException from int.Parse.
    /// </summary>
    public static bool GetBooleanValue(Dictionary<string, string> dictionary, string key, bool defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            String val = dictionary[key];
            if (val.Equals("true", StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }
            else if (val.Equals("false", StringComparison.CurrentCultureIgnoreCase))
            {
                return false;
            }
        }

        // For a missing key, the bool default becomes 1 or 0 and comes back unchanged, e.g. false
        // → 0 → false.
        return GetIntValue(dictionary, key, (defaultVal ? 1 : 0)) != 0;
    }

    public static int GetIntValue(Dictionary<string, string> dictionary, string key, int defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            // int.Parse uses the current culture and throws FormatException for non-integer text.
            // Callers get the exception, not the default.
            return int.Parse(dictionary[key]);
        }
        return defaultVal;
    }

    public static float GetFloatValue(Dictionary<string, string> dictionary, string key, float defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            // float.Parse follows the current culture's decimal separator, so the same file can
            // parse differently on machines with other locale settings.
            return float.Parse(dictionary[key]);
        }
        return defaultVal;
    }

    public static E GetEnumValue<E>(Dictionary<string, string> dictionary, string key, E defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            // The enum type comes from defaultVal, so the default also fixes the type. Name
            // matching is case-sensitive, and unknown names throw ArgumentException.
            return (E)Enum.Parse(defaultVal.GetType(), dictionary[key]);
        }
        return defaultVal;
    }

    public static String GetStringValue(Dictionary<string, string> dictionary, string key, String defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            return dictionary[key];
        }
        return defaultVal;
    }

    /// <summary>
    /// "1,2,3" gives (1,2,3). Any other number of comma-separated parts, e.g. "1,2", returns the
    /// default. A bad number still throws from float.Parse.
    /// </summary>
    public static Vector3 GetVector3Value(Dictionary<string, string> dictionary, string key, Vector3 defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            String[] components = dictionary[key].Split(',');

            if (components.Length == 3)
            {
                Vector3 v = new Vector3();
                v.x = float.Parse(components[0]);
                v.y = float.Parse(components[1]);
                v.z = float.Parse(components[2]);
                return v;
            }
            else
            {
                return defaultVal;
            }
        }
        return defaultVal;
    }

    /// <summary>
    /// Same as GetVector3Value but needs exactly four parts, x,y,z,w.
    /// </summary>
    public static Vector4 GetVector4Value(Dictionary<string, string> dictionary, string key, Vector4 defaultVal)
    {
        if (dictionary.ContainsKey(key))
        {
            String[] components = dictionary[key].Split(',');

            if (components.Length == 4)
            {
                Vector4 v = new Vector4();
                v.x = float.Parse(components[0]);
                v.y = float.Parse(components[1]);
                v.z = float.Parse(components[2]);
                v.w = float.Parse(components[3]);
                return v;
            }
            else
            {
                return defaultVal;
            }
        }
        return defaultVal;
    }

    /// <summary>
    /// "3,7,12" gives [3,7,12]. Any parse failure, including an empty value, is caught, logged and
    /// turned into an empty array. A missing key also gives an empty array.
    /// </summary>
    public static int[] GetIntArrayValue(Dictionary<string, string> dictionary, string key)
    {
        if (dictionary.ContainsKey(key))
        {
            try
            {
                String[] components = dictionary[key].Split(',');
                int[] outputInts = new int[components.Length];
                for (int i = 0; i < components.Length; i++)
                {
                    outputInts[i] = int.Parse(components[i]);
                }
                return outputInts;
            }
            catch (Exception)
            {
                Debug.Log("Error parsing " + key + " in properties.txt. It should be a comma-separated list of integers.  Returning an empty array.");
                return new int[0];
            }
        }

        return new int[0];
    }

    /// <summary>
    /// Tries the configured name first, then the default name. With a null default, as the shader
    /// pass passes, a missing texture gives null.
    /// </summary>
    public static Texture2D GetTextureValue(Dictionary<string, string> dictionary, string key, String defaultTexName)
    {
        String texName = defaultTexName;
        if (dictionary.ContainsKey(key))
        {
            texName = dictionary[key];
        }

        Texture2D result = FindTextureByName(texName);
        if (result == null)
        {
            result = FindTextureByName(defaultTexName);
        }

        return result;
    }

    public static Texture2D FindTextureByName(String name)
    {
        // Needs Instance to be set and the texture array assigned. Names are compared ignoring
        // case, and the first match wins.
        foreach (Texture2D texture in Instance.texturesAccessibleToSettingsManager)
        {
            if (texture.name.Equals(name, StringComparison.CurrentCultureIgnoreCase))
            {
                return texture;
            }
        }
        return null;
    }

    /// <summary>
    /// Keys shared by SaveCameraParameters and ReadCameraParameters, so the file written by one can
    /// be read back by the other.
    /// </summary>
    private static string CAM_POS_X = "CamPosX";
    private static string CAM_POS_Y = "CamPosY";
    private static string CAM_POS_Z = "CamPosZ";
    private static string CAM_ANGLE_X = "CamAngleX";
    private static string CAM_ANGLE_Y = "CamAngleY";
    private static string CAM_ANGLE_Z = "CamAngleZ";
    private static string CAM_FOV = "CamFov";

    /// <summary>
    /// Updates the calibrated values in Settings first, then overwrites the whole file with seven
    /// key=value lines in the format ReadDictionaryFromPropertiesFile reads.
    /// </summary>
    public static void SaveCameraParameters(Camera mainCamera)
    {
        Vector3 angles = mainCamera.transform.eulerAngles;
        Settings.calibratedCamPos.x = mainCamera.transform.position.x;
        Settings.calibratedCamPos.y = mainCamera.transform.position.y;
        Settings.calibratedCamPos.z = mainCamera.transform.position.z;
        Settings.calibratedEulerAngles.x = angles.x;
        Settings.calibratedEulerAngles.y = angles.y;
        Settings.calibratedEulerAngles.z = angles.z;
        Settings.calibratedFov = mainCamera.fieldOfView;

        // Floats are written using the current culture's default ToString format, and float.Parse
        // reads them back with the same culture on the same machine.
        string[] options = new string[] {CAM_POS_X + "=" + mainCamera.transform.position.x, 
            CAM_POS_Y + "=" + mainCamera.transform.position.y, 
            CAM_POS_Z + "=" + mainCamera.transform.position.z, 
            CAM_ANGLE_X + "=" + angles.x, 
            CAM_ANGLE_Y + "=" + angles.y, 
            CAM_ANGLE_Z + "=" + angles.z, 
            CAM_FOV + "=" + mainCamera.fieldOfView};

        File.WriteAllLines(GetCameraSettingsFile(), options);
    }

    /// <summary>
    /// Any key missing from the file keeps its current calibrated value. Values assigned before an
    /// exception stay in place.
    /// </summary>
    private void ReadCameraParameters(string propertiesFile)
    {
        try
        {
            // This local dictionary hides the settingsData field, so camera keys never reach the
            // reflection passes in Start.
            Dictionary<String, String> settingsData = ReadDictionaryFromPropertiesFile(propertiesFile);

            Settings.calibratedCamPos.x = GetFloatValue(settingsData, CAM_POS_X, Settings.calibratedCamPos.x);
            Settings.calibratedCamPos.y = GetFloatValue(settingsData, CAM_POS_Y, Settings.calibratedCamPos.y);
            Settings.calibratedCamPos.z = GetFloatValue(settingsData, CAM_POS_Z, Settings.calibratedCamPos.z);
            Settings.calibratedEulerAngles.x = GetFloatValue(settingsData, CAM_ANGLE_X, Settings.calibratedEulerAngles.x);
            Settings.calibratedEulerAngles.y = GetFloatValue(settingsData, CAM_ANGLE_Y, Settings.calibratedEulerAngles.y);
            Settings.calibratedEulerAngles.z = GetFloatValue(settingsData, CAM_ANGLE_Z, Settings.calibratedEulerAngles.z);
            Settings.calibratedFov = GetFloatValue(settingsData, CAM_FOV, Settings.calibratedFov);
        }
        catch (Exception ) { } // File probably doesn't exist, no problem.
    }
}
