using System;
using IxvoVo.Multiplayer;
using Assets.IxvoVo.Scripts.Multiplayer;
using IxvoVo;
using UnityEngine;


namespace IxvoVo
{
    /// <summary>
    /// Static global values initialized from the main scene prior to client launch.
    /// </summary>

    public class Settings
    {
        /// <summary>
        /// Treated as a sentinel. Any area with this exact name never matches another area, not
        /// even one with the same name.
        /// </summary>
        public const string UNIQUE_TRACKING_AREA_LOCATION = "My Own Unique Location";

        public static bool showExperimentalFeatures = true;
        public static bool doCompositing = false;
        public static bool captureInGameMode = true;
        public enum ExperienceChannelType
        {
            None, QRCode, ExperienceButton
        };

        public const string IS_WORLD_TRANSPARENT_KEY = "ICE_IS_WORLD_TRANSPARENT_KEY";

        public static int[] AutomaticExperienceCodes;

        private static float MINIMUM_Y_POSITION = -10f;

        /// <summary>
        /// The desired minimum cameraHeight.
        /// </summary>
        public static float cameraHeightMinimum = MINIMUM_Y_POSITION;



        private static string _IceFilename = null;
        public static string IceFileName
        {
            get { return _IceFilename; }
            internal set
            {
                // The report time is reset only when the filename actually changes, including
                // changes to or from null. Setting the same value again leaves it alone.
                if (SceneAnalyzer.Instance != null)
                    if ((value == null && _IceFilename != null) || (value != null && _IceFilename == null) || (value != null && !value.Equals(_IceFilename)))
                        SceneAnalyzer.Instance.resetReportTime();
                _IceFilename = value;
            }
        }



        public static bool useGUIToSelectMode = false;

        public static ClientChooser.ClientType clientMode = ClientChooser.ClientType.NORMAL_3D;
        public static string ConnectionPin { get; internal set; }
        public static int ExperienceCode { get; internal set; }

        public static float xAxisMarkerDimension = 40;
        public static float zAxisMarkerDimension = 40;
        public static float markerHeightOffGround = 4;
        public static Vector3 baseMarkerOffset = new Vector3(0, 0, 0);
        public static float ballMarkerRadius = 4;

        /// <summary>
        /// NaN marks "not calibrated". Comparisons with NaN are always false, so callers must test
        /// with float.IsNaN rather than ==.
        /// </summary>
        public static Vector3 calibratedCamPos = new Vector3(float.NaN, float.NaN, float.NaN);
        public static Vector3 calibratedEulerAngles = new Vector3(float.NaN, float.NaN, float.NaN);
        public static float calibratedFov = float.NaN;
        public static String ClientCalibrationMode { get; internal set; }

        public static string compositeMachineAvatarChoice = "";
        public static string compositingTrackedPlayerId = "";

        public static PlayerType playerType = PlayerType.USER_ACTOR;
        public static TelemetrySourceType telemetrySourceType = TelemetrySourceType.LOCAL;
        public static string externalTelemetrySource = "";
        public static AvatarChoice avatarChoice = AvatarChoice.Simple;
        public static string avatarChoiceString = "ICE cream cone";

        public static bool riftS = false;
        public static string[] possibleTrackingAreas = new string[] { Settings.UNIQUE_TRACKING_AREA_LOCATION };
        /// <summary>
        /// Must stay equal to hash(UNIQUE_TRACKING_AREA_LOCATION); the literal repeats that
        /// constant's text.
        /// </summary>
        public static long UNIQUE_TRACKING_AREA_LOCATION_HASH = Settings.hash("My Own Unique Location");

        public static string skeletonName = "Jordan";
        public static int selfRigidBodyId = 1;
        /// <summary>
        /// These are read from PlayerPrefs once, during static initialization. Later changes to the
        /// stored values are not seen until restart.
        /// </summary>
        public static bool selfTelemetryFromFlurry = PlayerPrefs.GetInt("selfTelemetryFromFlurry", 0) != 0;
        public static float flurryTelemetrySmoothingWindowLengthSeconds = PlayerPrefs.GetFloat("flurryTelemetrySmoothingWindowLengthSeconds", 0f);

        internal static void updatePossibleTrackingAreas(string[] trackingAreas)
        {
            bool addUnique = true;
            // The unique location is appended only when it is not already the last entry. If it
            // appears earlier in the input, it ends up in the result twice.
            if (trackingAreas != null && trackingAreas.Length > 0 && trackingAreas[trackingAreas.Length - 1].Equals(Settings.UNIQUE_TRACKING_AREA_LOCATION))
                addUnique = false;
            // The result always has at least one entry. A null or empty input gives just the
            // unique location.
            possibleTrackingAreas = new String[(trackingAreas == null ? 0 : trackingAreas.Length) + (addUnique ? 1 : 0)];
            if (trackingAreas != null)
                for (int ix = 0; ix < trackingAreas.Length; ix++)
                    possibleTrackingAreas[ix] = trackingAreas[ix];
            if (addUnique)
                possibleTrackingAreas[trackingAreas == null ? 0 : trackingAreas.Length] = Settings.UNIQUE_TRACKING_AREA_LOCATION;
        }

        //If either tracking area is the unique location, they can't be the same.
        //Only if the names are equal and not unique are they the same.
        public static bool areTrackingAreasTheSame(string t1, string t2)
        {
            // Throws if either argument is null, because Equals is called on both.
            if (t1.Equals(UNIQUE_TRACKING_AREA_LOCATION) || t2.Equals(UNIQUE_TRACKING_AREA_LOCATION))
                return false;
            if (t1.Equals(t2))
                return true;
            return false;
        }

        public static long hash(String value)
        {
            // A null or empty string hashes to 0.
            long hashValue = 0;
            if (value != null && value.Length > 0)
            {
                char[] chars = value.ToCharArray();
                for (int i = 0; i < chars.Length; i++)
                {
                    // A polynomial hash with base 31 over UTF-16 code units. Long arithmetic wraps
                    // silently on overflow, so long names still give a value. Example: "ab" gives
                    // 97*31 + 98 = 3105.
                    hashValue = (hashValue * 31) + chars[i];
                }
            }
            return hashValue;
        }

        private static string trackingAreaName = "Stage";
        /// <summary>
        /// -1 until setTrackingAreaName runs. The initial "Stage" name has no matching hash until
        /// then.
        /// </summary>
        private static long trackingAreaHash = -1;
        /// <summary>
        /// The hash is computed from the name before it is stored, so the two always describe the
        /// same string. The name is also saved to PlayerPrefs immediately.
        /// </summary>
        public static void setTrackingAreaName(string trackingArea)
        {
            trackingAreaHash = hash(trackingArea);
            trackingAreaName = trackingArea;
            PlayerPrefs.SetString(MultiplayerManager.LAST_TRACKING_AREA, trackingAreaName);
            PlayerPrefs.Save();
        }

        public static string getTrackingAreaName()
        {
            return trackingAreaName;
        }

        public static long getTrackingAreaHash()
        {
            return trackingAreaHash;
        }

        /// <summary>
        /// The session name to use.
        /// Default in the client is "default".
        /// </summary>
        public static string SessionName = "default";

        /// <summary>
        /// The vivox conversation distance
        /// Default is 5 meters
        /// </summary>
        public static int VivoxConversationalDistance = 5;

        /// <summary>
        /// The vivox audibility distance
        /// Default is 20 meters
        /// </summary>
        public static int VivoxAudibleDistance = 20;

        /// <summary>
        /// The vivox fade intensity
        /// Default is 8
        /// </summary>
        public static float VivoxFadeIntensity = 8;

        /// <summary>
        /// The vivox initial volume
        /// Default is 0
        /// </summary>
        public static int VivoxVolume = 0;

        /// <summary>
        /// The Look Around FFA mode. Could be "Target" or "TwoPoint".
        /// </summary>
        public enum FFA_Mode_Type { Target, TwoPoint };
        public static FFA_Mode_Type FFA_Mode = FFA_Mode_Type.Target;
        
        public static bool showChaperoneForSpectator = false;


        /// <summary>
        /// If this is true, we will ignore changes to the stage size from other machines except for the first one to connect.
        /// </summary>
        public static bool ignoreStageChanges = false;

        public enum StageChangeControl { Host, All };

        /// <summary>
        /// This is to control whether the stage will be changed.
        /// 
        /// Options are: "All" - anyone connecting can change the tracking area and by extension the stage
        ///              "Host" - only the first machine to connect can change the tracking area
        /// </summary>
        public static StageChangeControl stageChangeControl = StageChangeControl.All;

        public static bool showHololensCursorAfterCalibration = false;

        public static bool isARPlayer = false;
        public static bool allowARPlayerToSeeAvatarsInSameSpace = true;

        /// <summary>
        /// Settings for triangulation of gaze
        /// </summary>
        public enum HeadTriangulationMethod {
    		CONSTANT,
			SPIN,
			TARGETS
    		}
		/// <summary>
		/// The two arrays are paired by index, so both must keep the same length and order. For
		/// example, -30 goes with 0.26.
		/// </summary>
		public static readonly float[] AverageArmAngles = { -60f, -30f, 0f, 30f, 60f };
		public static readonly float[] AverageArmLengths = { .22f, .26f, .35f, .44f, .57f };
        public static HeadTriangulationMethod activeHeadTriangulationMethod = HeadTriangulationMethod.CONSTANT;
        internal static bool useTriangulationCalibration = true;

		/// <summary>
		/// Show the memory usage chart in the debug menu
		/// </summary>
		public static bool showMemoryUsage = false;

        /// <summary>
        /// If true, when the application isn't in focus the bubble mask will be enabled,
        /// if false, when unfocused the screen will become blank
        /// </summary>
        public static bool isBubbleMaskEnabled = false;

		public static bool isHost = false;      //Forces only this one client to establish the tracking area in a multiplayer system.

        public static bool isLeftHanded = false;

        /// <summary>
        /// Should the application be fullscreen, read in from a command line argument
        /// </summary>
        public static bool fullscreen = false;

        public static bool loadTexturesCompressed = true;

        public static bool AutomaticPublicExperience = false;

        /// <summary>
        /// A value of 0 disables it. Presumably a probability in the range 0 to 1.
        /// </summary>
        public static float FakeCodeChance = 0.000f;

        public static float MinConnectionTime = 5f;
        public static float MaxConnectionTime = 45f;

        /// <summary>
        /// Skip waiting on Vivox to login
        /// </summary>
        public static bool skipVivox = false;

        /// <summary>
        /// The local address that discovery announces from and takes connection requests on; null for any.
        /// </summary>
        public static string discoveryAddress = null;

        /// <summary>
        /// The Hub URL that the ICE client will attempt to connect to.  It is neccessary for remote instances of the client to have a publicly resolvable address.  However, for SAMURAI and local testing, the Hub must resolve to localhost 
        /// </summary>
        public static string HubUrl = PROD_HUB_URL;
        public const string PROD_HUB_URL = "https://hub.example";
        public const string DEV_HUB_URL = "http://hub-dev.example";
        public const string LAB_HUB_URL = "http://hub-lab.example";
        public const string BETA_HUB_URL = "http://hub-beta.example";
        public const string LOCAL_HUB_URL = "http://localhost:8080/ixvovo-hub-server";
        /// <summary>
        /// The server that the asset lists, the scape list and the bundles are fetched from; null keeps the fixed asset URLs.
        /// </summary>
        public static string AssetsUrl = null;
        /// <summary>
        /// The log server that error and crash reports are posted to; null keeps the fixed log URL.
        /// </summary>
        public static string LogsUrl = null;

        public static long FlurryIdentifierOverride { get; internal set; }

        public static bool EnhanceTileReveals { get; internal set; }

        public const string BuildNumber = "1.0.0";

        public static bool showConnectWithIPButton = false;

        public static bool connectDirectlyToICE = false;

        /// <summary>
        /// Version thresholds compared against the SAMURAI version.
        /// </summary>
        static int[] compatibleSamuraiVersionHigher = new int[] { 2, 1, 1 };
        static int[] compatibleSamuraiVersionLower = new int[]  { 2, 1, 0 };
        static int[] samuraiVersion = new int[] { 1, 0, 0 };
        
        /// <summary>
        /// Overwrites the stored SAMURAI version as it goes. On a malformed part it returns false
        /// with a partially filled array, where the rest is 0. Throws on a null string.
        /// </summary>
        public static bool ParseVersionNumber(string versionString)
        {
            string[] versionParts = versionString.Split('.');
            // Split never returns null or an empty array, so this branch cannot be taken. An empty
            // string yields one empty part, which then fails TryParse instead.
            if (versionParts == null || versionParts.Length == 0)
            {
                Debug.Log("Malformed version string " + versionString);
                return false;
            }
            samuraiVersion = new int[versionParts.Length];
            for (int ix = 0; ix < versionParts.Length; ix++)
            {
                int info = 0;
                if (Int32.TryParse(versionParts[ix], out info)) { samuraiVersion[ix] = info; }
                else
                {
                    Debug.Log("Malformed version string " + versionString);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares part by part from the most significant. A version that is shorter than desired
        /// and equal so far counts as lower. For example, 2.1 vs 2.1.0 returns false.
        /// </summary>
        public static bool IsSamuraiVersionGreaterThanOrEqualTo(int[] desiredVersion)
            {
            for (int ix = 0; ix < desiredVersion.Length; ix++)
            {
                if (ix >= samuraiVersion.Length)
                    return false;
                if (samuraiVersion[ix] > desiredVersion[ix])
                    return true;
                if (samuraiVersion[ix] < desiredVersion[ix])
                    return false;
            }
            return true;
        }        

        public static bool IsSamuraiVersionGreaterThanDesired()
        {
            // Only the common prefix is compared, and equality returns false. For example, 2.1.1
            // is not greater, 2.1.2 is, and 2.2 is.
            for (int ix = 0; ix < compatibleSamuraiVersionHigher.Length && ix < samuraiVersion.Length; ix++)
            {
                if (samuraiVersion[ix] > compatibleSamuraiVersionHigher[ix])
                    return true;
                if (samuraiVersion[ix] < compatibleSamuraiVersionHigher[ix])
                    return false;
            }
            return false;
        }

        public static bool IsSamuraiVersionLessThanDesired()
        {
            // Only the common prefix is compared, and equality returns false. For example, 1.9.9
            // is less, 2.1.0 is not, and 2.1 is not.
            for (int ix = 0; ix < compatibleSamuraiVersionLower.Length && ix < samuraiVersion.Length; ix++)
            {
                if (samuraiVersion[ix] < compatibleSamuraiVersionLower[ix])
                    return true;
                if (samuraiVersion[ix] > compatibleSamuraiVersionLower[ix])
                    return false;
            }
            return false;
        }

        public static bool demosAndShows = false;

        public static ClientChooser.AspectRatioDevice aspectRatio = ClientChooser.AspectRatioDevice.Mobile_AspectRatio_16x9;

        private static bool _allowInteractivity = true;

        internal static bool AllowInteractivity
            {
            get
            {
                //Interact (with things)
                //Hololens Cursor (and lines) can be shown
                return _allowInteractivity && !SettingsManager.Instance.VideoRecorderModeActive;
            }
            set
            {
                _allowInteractivity = value;
            }
        }

        //Whether to render objects that are transparent, or render shadows.
        public static bool isWorldTransparent = false;

        internal static bool forceClientMode = false;

        internal static string videoCards = "";

        public static string skipToLayout = "";
        public static bool hasSkippedToLayout = false;

        public static IxvoVo.Multiplayer.DeviceType deviceType = IxvoVo.Multiplayer.DeviceType.Unknown;
    }
}
