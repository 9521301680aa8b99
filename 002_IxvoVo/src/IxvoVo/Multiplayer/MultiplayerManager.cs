/*
 * Keeps the local table of players keyed by unique id and applies server-sent player descriptions
 * to it, adding, rebuilding or updating avatars and their visibility by tracking area. It also
 * batches the self player's telemetry and sends it through a CentralizedTelemetryService at about
 * 30 packets a second. Start loads the social distance circle and hooks the connection state.
 * Initialize registers command invokers, Connect builds a UDP or WebSocket transport, and
 * Disconnect plus a deferred Cleanup tear this down. Each frame, Update builds queued avatars,
 * places ghost copies of players standing on other stages and flushes telemetry, while LateUpdate
 * animates stage transitions. The last region estimates head position from a handheld device pose
 * using arm distances.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.XR;

using UnityEngine.UI;

using IxvoVo.Messaging;
using Assets.IxvoVo.Scripts.Multiplayer.Transport;
using System.Net;
using System.Linq;
using System.Net.Sockets;
using Assets.IxvoVo.Scripts.Multiplayer;
using UnigineApp.Messaging.Command.Invoker;

namespace IxvoVo.Multiplayer
{
    public class MultiplayerManager : MonoBehaviour
    {
        /// <summary>
        /// PlayerPrefs keys for the self player's state between sessions. UpdateSelfPlayerState
        /// writes them, and Start and SendPlayerDescription read some of them back.
        /// </summary>
        public static readonly string PREFS_PLAYER_NAME = "PREFS_PLAYER_NAME";
        public static readonly string LAST_TRACKING_AREA = "recentTrackingArea";
        public static readonly string PLAYER_PREFS_AVATAR_CHOICE = "avatarChoice";

        /// <summary>
        /// The three color components are stored as separate floats taken from
        /// PlayerDescription.color. SendPlayerDescription checks only the red key before reading
        /// all three, so a missing green or blue key reads back as PlayerPrefs' default of 0.
        /// </summary>
        public static readonly string PLAYER_PREFS_FAVORITE_COLOR_R = "playerColorRed";
        public static readonly string PLAYER_PREFS_FAVORITE_COLOR_G = "playerColorGreen";
        public static readonly string PLAYER_PREFS_FAVORITE_COLOR_B = "playerColorBlue";

        /// <summary>
        /// Stored as 1 for host and 0 otherwise by UpdateSelfPlayerState.
        /// </summary>
        public static readonly string PLAYER_PREFS_IS_HOST = "host";

        public readonly bool UseDirectTelemetryWherePossible = false;
        private IxvoVoRemoteConnection connection;
        public bool HasSelfArmDistance { get; private set; }
        public Material GhostIceCreamMaterial;
        public Material GhostConeMaterial;

        /// <summary>
        /// Alpha passed with the player's color when the ghost head material is set in
        /// FindOrCreateGhostForPlayer; the ghost body gets no opacity value.
        /// </summary>
        public float GhostOpacity = 0.33f;

        double[] position = new double[3];
        double[] orientation = new double[4];

        // Called when any of the flurry players is updated
        public event PlayerUpdateHandler PlayerUpdated = delegate { };

        /// <summary>
        /// Found by name in Start and hidden straight away; GameObject.Find only returns active
        /// objects, so a dialog that starts inactive stays null.
        /// </summary>
        GameObject disconnectedDialog;

        /// <summary>
        /// Only appears in the connection log line written by Connect.
        /// </summary>
        string engineName = "UnityClient";

        /// <summary>
        /// Overwritten by Initialize and sent to the server with every SendPlayerDescription and
        /// UpdateSelfColor call.
        /// </summary>
        PlayerType playerType = PlayerType.USER_ACTOR;
        Dictionary<string, AvatarBodyParts> mAvatarBodyParts;

        private Rect windowRect = new Rect(16f, 16f, 128f, 64f);

        /// <summary>
        /// Assigned in Awake, so it is usable from other components' Start methods; if several
        /// instances exist, the last one to wake wins.
        /// </summary>
        public static MultiplayerManager Instance { get; private set; }

        /// <summary>
        /// Pairs a controller pitch angle with the arm distance measured at that angle. Ordering
        /// compares the angle alone so that List.Sort keeps the table ascending by angle, which
        /// EstimateHeadPosition's linear search relies on.
        /// </summary>
        private class AngleDistancePair : IComparable<AngleDistancePair>
        {
            public AngleDistancePair(float a, float d)
            {
                angle = a;
                distance = d;
            }

            public float angle;
            public float distance;


            /// <summary>
            /// Equal angles compare as 0, and List.Sort is not stable, so duplicate angles may end
            /// up in any relative order.
            /// </summary>
            public int CompareTo(AngleDistancePair other)
            {
                return angle.CompareTo(other.angle);
            }
        }

        /// <summary>
        /// Calibration table, kept sorted by angle after every AddSelfArmDistance call.
        /// </summary>
        private List<AngleDistancePair> selfArmDistancesByAngle = new List<AngleDistancePair>();
        /// <summary>
        /// True once any angle/distance pair is added; EstimateHeadPosition checks it before the
        /// single-distance flag, so a table wins over SetSelfArmDistance's value.
        /// </summary>
        private bool hasArmDistancesByAngle = false;

        /// <summary>
        /// Every known participant, the self player included once the server lists it, keyed by the
        /// server's unique id. Most methods take lock(players) before reading or changing it.
        /// </summary>
        Dictionary<long, Player> players = new Dictionary<long, Player>();
        /// <summary>
        /// Used as the key both in UpdatePlayerLocally's dispatch and in the key/value updates sent
        /// by UpdatePlayerOnServer.
        /// </summary>
        public const string TRACKING_AREA_KEY = "trackingArea";
        /// <summary>
        /// Reports the flag that Connect sets and Disconnect clears.
        /// </summary>
        internal bool isConnected()
        {
            return connected;
        }

        /// <summary>
        /// Ensures the current tracking area name is one of Settings.possibleTrackingAreas, using
        /// case-sensitive string Equals. With no match, the last entry is chosen. For example, with
        /// areas {"A","B","C"} and a current name "X", the name becomes "C". A null or empty list
        /// leaves the name as it is.
        /// </summary>
        internal void fixTrackingArea()
        {
            if (Settings.possibleTrackingAreas != null && Settings.possibleTrackingAreas.Length > 0)
            {
                bool foundMatch = false;
                for (int i = 0; i < Settings.possibleTrackingAreas.Length; i++)
                {
                    if (Settings.getTrackingAreaName().Equals(Settings.possibleTrackingAreas[i]))
                    {
                        foundMatch = true;
                        break;
                    }
                }

                if (!foundMatch)
                {
                    Settings.setTrackingAreaName(Settings.possibleTrackingAreas[Settings.possibleTrackingAreas.Length - 1]);

                    // The local update runs first; for the self id it writes the name to Settings
                    // and re-evaluates visibility of every avatar before the server is told.
                    UpdatePlayerLocally(getUniqueSelfId(), TRACKING_AREA_KEY, Settings.getTrackingAreaName());
                    UpdatePlayerOnServer(getUniqueSelfId(), TRACKING_AREA_KEY, Settings.getTrackingAreaName());
                }
            }
        }


        public double telemetryTimeDelayInSeconds;

        private string localIPAddress;

        /// <summary>
        /// Sends one key/value pair for a player through the UpdatePlayerDataCommandInvoker
        /// registered in Initialize. It does nothing in direct-to-ICE mode, and it does nothing
        /// when the lookup does not yield that invoker type, since the as-cast then gives null.
        /// </summary>
        internal void UpdatePlayerOnServer(long id, string key, string value)
        {
            // Send updated data to other players displayed on MMS Management Console,
            // through our server
            if (!Settings.connectDirectlyToICE)
            {
                UpdatePlayerDataCommandInvoker command = ConnectionManager.Instance
                    .getCommand(typeof(UpdatePlayerDataCommandInvoker)) as UpdatePlayerDataCommandInvoker;
                if (command != null)
                {
                    // The numeric id is sent as its decimal string form.
                    command.sendPlayerData(id + "", key, value);
                }
            }
        }

        /// <summary>
        /// Applies a single key/value change to a player already in the table; ids that are not
        /// present are ignored and raise no event. "color" values are three comma-separated 0..255
        /// integers, so "255,128,0" becomes {1.0, 0.502, 0.0}. A value with fewer than three parts
        /// or a non-integer part throws from the index or int.Parse.
        /// </summary>
        internal void UpdatePlayerLocally(long id, string key, string value)
        {
            lock (players)
            {
                if (players.ContainsKey(id))
                {
                    Player player = players[id];

                    // check for special keys
                    if (key.Equals("color"))
                    {
                        string[] colors = value.Split(new char[] { ',' });
                        float[] colorArray = { (int.Parse(colors[0])) / 255.0f,
                                        (int.Parse(colors[1])) / 255.0f,
                                        (int.Parse(colors[2])) / 255.0f};
                        player.SetColor(colorArray);

                    }
                    else if (key.Equals(TRACKING_AREA_KEY))
                    {

                        // Stored before any visibility work, because updatePlayerTrackingArea
                        // compares this field against the self player's area.
                        player.playerDescription.trackedAreaName = value;

                        if (player.playerDescription.uniqueId == uniqueSelfId)
                        {
                            // important to set this before recalculating the visible state of each avatar
                            Settings.setTrackingAreaName(value);

                            // need to update visible state of all avatars if self area changes
                            foreach (var entry in players.Values)
                            {
                                updatePlayerTrackingArea(entry);
                            }
                        }
                        else
                        {
                            // When another player moves areas, only that player's visibility and
                            // voice muting need re-evaluating.
                            updatePlayerTrackingArea(player);
                        }
                    }
                    else if (key.Equals("avatarChoice"))
                    {
                        // The literal matches the value of PLAYER_PREFS_AVATAR_CHOICE;
                        // updatePlayerAvatar destroys the old avatar and builds the new one.
                        updatePlayerAvatar(player, value);
                    }

                    // Listeners receive a fresh copy of the table, so they can enumerate it
                    // without holding the lock or seeing later changes.
                    if(PlayerUpdated != null)
                    {
                        PlayerUpdated(new Dictionary<long, Player>(players));
                    }

                }
            }
        }

        /// <summary>
        /// Linear scan under the lock that returns the first player whose flurryIdentifier matches,
        /// or null if none does.
        /// </summary>
        public Player findPlayerByFlurryIdentifier(long flurryIdentifier)
        {
            Player match = null;
            lock (players)
            {
                foreach (Player player in players.Values)
                {
                    if (player.playerDescription.flurryIdentifier == flurryIdentifier)
                    {
                        match = player;
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Same scan by display name, compared with case-sensitive string Equals; the first match
        /// wins if names repeat.
        /// </summary>
        public Player findPlayerByIdentifier(string identifier)
        {
            Player match = null;
            lock (players)
            {
                foreach (Player player in players.Values)
                {
                    if (player.playerDescription.identifier.Equals(identifier))
                    {
                        match = player;
                        break;
                    }
                }
            }

            return match;
        }

        /// <summary>
        /// Runs before any Start, so the singleton is set before Start below and before other
        /// objects' Start methods use it.
        /// </summary>
        private void Awake()
        {
            Debug.Log(this.gameObject.name + " awake. 1 of 2");

            Instance = this;

            Debug.Log(this.gameObject.name + " awake. 2 of 2");
        }

        /// <summary>
        /// Template for the floor circle, set only after the asset bundle callback runs; until then
        /// addSocialDistanceCircleToObject adds nothing.
        /// </summary>
        internal GameObject socialDistanceCircleCopy;

        /// <summary>
        /// Loads the circle bundle asynchronously, hides the disconnect dialog, subscribes to
        /// connection changes, picks the self display name, and hooks the user-count updater.
        /// </summary>
        public void Start()
        {
            Debug.Log(this.gameObject.name + " started. 1 of 2");

            // instantiate social distance circle to attach to simple avatars
            AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.GenericItem,
                                                            "socialdistcircle", this.gameObject,
                                                            null,
                () =>
                {
                    // find the circle object
                    for (int i = 0; i < this.gameObject.transform.childCount; i++)
                    {
                        // The first child of this object not named AvatarGeometryManager is taken
                        // as the circle; the loader was given this object in its call above.
                        Transform t = this.gameObject.transform.GetChild(i);

                        // do not copy the geometry container object
                        if (t.gameObject.name.Equals("AvatarGeometryManager"))
                        {
                            continue;
                        }
                        else
                        {
                            socialDistanceCircleCopy = t.gameObject;
                            break;
                        }
                    }

                    // automatically attach it to self's main camera so it gets put on floor
                    GameObject mainCamera = ClientChooser.getMainCamera();
                    // The circle goes under the camera's parent, with the camera itself as the
                    // object whose position it follows.
                    addSocialDistanceCircleToObject(mainCamera.transform.parent, mainCamera);
                });

            disconnectedDialog = GameObject.Find("DisconnectedDialog");
            if (disconnectedDialog != null)
            {
                disconnectedDialog.SetActive(false);
            }

            mAvatarBodyParts = new Dictionary<string, AvatarBodyParts>();

            // A drop to DISCONNECTED only sets doCleanup here; the teardown itself runs later
            // inside Update.
            ConnectionManager.Instance.ConnectionStateChanged += ConnectionManager_Instance_ConnectionStateChanged;

            // A name saved from an earlier session wins; otherwise the OS device name is used.
            if (PlayerPrefs.HasKey(PREFS_PLAYER_NAME))
            {
                selfIdentifier = PlayerPrefs.GetString(PREFS_PLAYER_NAME);
                Debug.Log("My participant name is: " + selfIdentifier + " from PlayerPrefs.");
            }
            else
            {
                selfIdentifier = SystemInfo.deviceName;
                Debug.Log("My participant name is: " + selfIdentifier + " from Device Name.");

            }

            // Starting the timer here delays the first telemetry flush in Update by at least 1/30
            // s.
            lastICEflurrySendTime = Time.time;

            // update the connected user count when remote players change
            PlayerUpdated += MultiplayerManager_PlayerUpdated;

            Debug.Log(this.gameObject.name + " started. 2 of 2");
        }

        /// <summary>
        /// Adds at most one circle per parent: any FollowInPlane already found anywhere below the
        /// parent prevents a second. The clone keeps its local transform relative to the new
        /// parent, because SetParent is called with worldPositionStays false.
        /// </summary>
        internal void addSocialDistanceCircleToObject(Transform parent, GameObject sourceOfXYPlane)
        {
            if (socialDistanceCircleCopy) {
                var existingCircle = parent.gameObject.GetComponentInChildren<FollowInPlane>();
                if (existingCircle == null)
                {
                    GameObject socialDistanceCircleClone = Instantiate<GameObject>(socialDistanceCircleCopy);
                    socialDistanceCircleClone.transform.SetParent(parent, false);
                    FollowInPlane followcircle = socialDistanceCircleClone.AddComponent<FollowInPlane>();
                    followcircle.source = sourceOfXYPlane;
                    socialDistanceCircleClone.SetActive(true);
                }
            }
        }

        /// <summary>
        /// A null snapshot is shown as zero users.
        /// </summary>
        private void MultiplayerManager_PlayerUpdated(Dictionary<long, Player> playersSnapshot)
        {
            // Update number of users in SideBar
            if (SideBarUIActions.Instance != null)
            {
                SideBarUIActions.Instance.ConnectedUsersCount = playersSnapshot != null ? playersSnapshot.Count : 0;
            }
        }

        /// <summary>
        /// Must run before Connect, SendPlayerDescription, UpdateSelfColor and
        /// SendIcePresenceUpdate, which all fetch invokers from ConnectionManager by type. With a
        /// null connection the invokers are not registered, though the other fields are still
        /// stored.
        /// </summary>
        public void Initialize(IxvoVoRemoteConnection connection, PlayerType playerType, TelemetrySourceType telemetrySourceType,
            string externalTelemetrySource)
        {
            this.connection = connection;
            this.playerType = playerType;
            this.telemetrySourceType = telemetrySourceType;
            this.externalTelemetrySource = externalTelemetrySource;

            if (connection != null)
            {
                ConnectionManager.Instance.registerCommand(new UpdatePlayerPositionCommandInvoker(connection.messageService));
                ConnectionManager.Instance.registerCommand(new UpdatePlayerDescriptionCommandInvoker(connection.messageService));
                ConnectionManager.Instance.registerCommand(new UpdateIcePresenceInfoCommandInvoker(connection.messageService));

                // Send updated data to other players displayed on MMS Management Console,
                // through our server
                ConnectionManager.Instance.registerCommand(new UpdatePlayerDataCommandInvoker(connection.messageService));
            }

        }

        /// <summary>
        /// Takes the first IPv4 address of this host. If there is none, the loopback default stays.
        /// </summary>
        public void cacheLocalIP()
        {
            // The loopback value is set first so that the ?? below keeps it when the host has no
            // IPv4 address. Dns.GetHostEntry can throw a SocketException if the host name cannot
            // be resolved.
            localIPAddress = "127.0.0.1";
            IPHostEntry host = Dns.GetHostEntry(Dns.GetHostName());
            localIPAddress = host.AddressList.FirstOrDefault(ip => ip.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? localIPAddress;
            Debug.Log("Local IP Address = " + localIPAddress);
        }

        /// <summary>
        /// Resolves the address lazily on first use and reuses the cached string afterwards.
        /// </summary>
        public string getLocalIP()
        {
            if (localIPAddress == null)
            {
                cacheLocalIP();
            }

            return localIPAddress;
        }

        /// <summary>
        /// Starts a multiplayer session. Any earlier telemetry service is disconnected first, a
        /// transport is chosen from ConnectionManager's transport type, and a new service is
        /// created unless in direct-to-ICE mode. Then the session is marked connected and telemetry
        /// starts for players already known.
        /// </summary>
        public void Connect()
        {
            Debug.Log("Player connecting... " + selfIdentifier + ", (" + SystemInfo.deviceName + "), " + engineName + ", " + getLocalIP() + ", " + Settings.deviceType + ", " + ClientChooser.GetClientType() + ", " + playerType + ", " + telemetrySourceType + ", " + Settings.getTrackingAreaName());

            if(centralizedTelemetryService != null)
            {
                centralizedTelemetryService.Disconnect();
                centralizedTelemetryService = null;
            }

            // Cleared here; Disconnect sets it back to true.
            telemetryIsStopped = false;

            // create either a UDP or Web socket transport
            Assets.IxvoVo.Scripts.Multiplayer.Transport.Transport transport = null;
            if (ConnectionManager.Instance.transportType == TransportType.SOCKET)
            {
                Debug.Log("Creating socket transport over port " + ConnectionManager.IceFlurryPort);
                //subclass using UDP socket
                transport = new UDPTransport(ConnectionManager.IceFlurryIPAddress, ConnectionManager.IceFlurryPort);
            }
            else if (ConnectionManager.Instance.transportType == TransportType.WEB_SOCKET)
            {
                Debug.Log("Creating WebSocket transport over port " + ConnectionManager.IceFallbackPort);
                //subclass using Websockets
                transport = new WebSocketTransport(ConnectionManager.IceFlurryIPAddress,
                    ConnectionManager.IceFlurryPort,
                    ConnectionManager.Instance.successfulConnectionDetail.clientContextPath);
            }

            // In direct-to-ICE mode no service is created, so centralizedTelemetryService stays
            // null and Update neither flushes telemetry nor processes messages.
            if (!Settings.connectDirectlyToICE)
            {
                // CentralizedTelemetryService only centralizes telemetry through the MMS
                centralizedTelemetryService = new CentralizedTelemetryService(this, transport);
                centralizedTelemetryService.Connect();
                // Presence is announced right after the service connects; before the self player
                // is known it falls back to Settings values.
                SendIcePresenceUpdate();
            }

            // Set only after the service exists. Until then UpdatePlayerDescriptions discards
            // incoming lists, and addPlayer does not start telemetry.
            connected = true;

            if (!Settings.connectDirectlyToICE)
            {
                // Players that arrived earlier start telemetry here, while later arrivals start it
                // in addPlayer. Both paths lock the player object, as Disconnect does.
                lock (players)
                {
                    foreach (var kvp in players)
                    {
                        lock (kvp.Value)
                        {
                            kvp.Value.StartTelemetry(this);
                        }
                    }
                }
            }

            // ConnectionManager is told last, after transport, service and telemetry are all set
            // up.
            ConnectionManager.Instance.MultiplayerConnectionComplete();
        }

        /// <summary>
        /// Renames the self player locally at once, but sends the description to the server only
        /// while ConnectionManager reports CONNECTED; otherwise the new name is sent by a later
        /// SendPlayerDescription.
        /// </summary>
        public void setSelfIdentifier(string newSelfIdentifier)
        {
            Debug.Log("Setting Avatar Name = " + newSelfIdentifier);
            selfIdentifier = newSelfIdentifier;

            // locally update the current player entry
            lock (players)
            {
                if (players != null && players.ContainsKey(uniqueSelfId))
                {
                    players[uniqueSelfId].playerDescription.identifier = selfIdentifier;
                }
            }

            // send to MMS so that other participants see updated value
            if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
            {
                SendPlayerDescription();
            }
        }

        public string getSelfIdentifier()
        {
            return selfIdentifier;
        }


        private string selfIdentifier;
        /// <summary>
        /// Server-assigned id of the local participant; 0 means not yet assigned, which GetSelf,
        /// GetPlayer and UpdateSelfColor check for.
        /// </summary>
        private long uniqueSelfId;

        /// <summary>
        /// Should be set before player lists arrive, so addPlayer recognises the self entry and
        /// subscribes to its head telemetry.
        /// </summary>
        public void setUniqueSelfId(long uniqueId)
        {
            Debug.Log("Setting uniqueSelfId = " + uniqueId);
            uniqueSelfId = uniqueId;
        }

        internal long getUniqueSelfId()
        {
            return uniqueSelfId;
        }

        /// <summary>
        /// Finds the player whose voice username, derived from its deviceUniqueId, equals the given
        /// identifier, and toggles that player's positional muting. Only the first match is
        /// handled, and the search returns right after it, so the not-found log runs only when
        /// nothing matched.
        /// </summary>
        public void updateMuteStatusOfVivoxPlayer(string vivoxIdentifier)
        {
            if (VivoxVoiceManager.Instance != null)
            {
                lock (players)
                {
                    foreach (Player player in players.Values)
                    {
                        if (VivoxVoiceManager.Instance.GetUsername(player.playerDescription.deviceUniqueId, false).Equals(vivoxIdentifier))
                        {
                            Debug.Log(vivoxIdentifier + " is " + player.playerDescription.identifier);
                            VivoxVoiceManager.Instance.MuteOrUnmutePositionalPlayer(player);

                            return;
                        }
                    }
                }

                Debug.Log("Could not find player with deviceUniqueId " + vivoxIdentifier);
            }
        }

        TelemetrySourceType telemetrySourceType;
        /// <summary>
        /// Both are stored by Initialize and only appear in Connect's log line.
        /// </summary>
        string externalTelemetrySource;

        /// <summary>
        /// Non-null from Connect (outside direct-to-ICE mode) until Disconnect; Update and
        /// TelemetryUpdated treat null as "do not send".
        /// </summary>
        public CentralizedTelemetryService centralizedTelemetryService;

        /// <summary>
        /// Batches of this many queued items or more are cleared in Update without being sent.
        /// </summary>
        private const int MAX_PACKETS_PER_FRAME = 100;
        private const float ICE_FLURRY_FRAMERATE = 30f;
        /// <summary>
        /// 1 / 30 ≈ 0.0333 s between telemetry flushes; at 60 frames a second that is about every
        /// other frame.
        /// </summary>
        private const float TIME_BETWEEN_ICEFLURRY_PACKETS = 1f / ICE_FLURRY_FRAMERATE;
        private float lastICEflurrySendTime;

        private bool connected;
        private GameObject riftCamera;

        /// <summary>
        /// Starts true, is cleared by Connect and set again by Disconnect.
        /// </summary>
        internal bool telemetryIsStopped = true;
        /// <summary>
        /// Set once by UpdatePlayerDescriptions when the self id first appears in the table, and
        /// consumed once by Update to open the profile UI.
        /// </summary>
        internal bool justFoundSelfPlayer = false;
        /// <summary>
        /// Re-armed by Disconnect so that the self player's first appearance in the next session
        /// triggers the profile UI again.
        /// </summary>
        internal bool checkForNewSelfPlayer = true;

        /// <summary>
        /// Treats the incoming dictionary as the full roster. Players missing from it are removed,
        /// new ids are added, simple avatars whose avatar string changed are rebuilt, and the rest
        /// are updated in place; then every player's visibility is re-evaluated. Lists that arrive
        /// while not connected are dropped.
        /// </summary>
        internal void UpdatePlayerDescriptions(Dictionary<long, PlayerDescription> updatedPlayerDescriptions)
        {
            if (!connected)
            {
                Debug.Log("Discarding an updated list of players because MultiplayerManager is not connected");
                return;
            }

            Debug.Log("Updating players...");

            // destroy avatars for any players not present in list
            List<Player> playersToRemove = new List<Player>();
            // Removals are collected first and applied outside the enumeration, because
            // removePlayer deletes from the dictionary being iterated. Its nested lock on players
            // is allowed, since C# locks are reentrant.
            lock (players)
            {
                foreach (Player player in players.Values)
                {
                    if (!updatedPlayerDescriptions.ContainsKey(player.playerDescription.uniqueId))
                    {
                        playersToRemove.Add(player);
                    }
                }
            }
            foreach (Player player in playersToRemove)
            {
                removePlayer(player.playerDescription.uniqueId);
            }

            // create or update avatars for remaining players
            lock (players)
            {
                foreach (KeyValuePair<long, PlayerDescription> entry in updatedPlayerDescriptions)
                {
                    Debug.Log(string.Format("Player {0} avatar choice is {1}", entry.Value.identifier, entry.Value.avatarChoiceString));
                    // The loop expects each key to equal its description's uniqueId, since the
                    // branches below index players by the description's id.
                    long uniqueId = entry.Key;
                    if (!players.ContainsKey(uniqueId))
                    {
                        addPlayer(entry.Value);
                    }
                    else if (entry.Value.avatarChoice == AvatarChoice.Simple
                        && !players[entry.Value.uniqueId].playerDescription.avatarChoiceString.Equals(entry.Value.avatarChoiceString))
                    {
                        // simple avatars are identical, but each of them stores its own color
                        removePlayer(entry.Value.uniqueId);
                        // Going back through addPlayer re-queues geometry and restarts telemetry
                        // for the rebuilt player if connected.
                        addPlayer(entry.Value);
                    }
                    else
                    {
                        updatePlayer(players[entry.Value.uniqueId], entry.Value);
                    }
                }

                foreach (Player player in players.Values)
                {
                    // Runs for every player, because the self player's area may have changed in
                    // this list and that changes what every other avatar should show.
                    updatePlayerTrackingArea(player);
                }

                if (PlayerUpdated != null)
                {
                    PlayerUpdated(new Dictionary<long, Player>(players));
                }
            }

            if (PlayerUpdated != null)
            {
                PlayerUpdated(new Dictionary<long, Player>(players));
            }

            // Detects the self player's first appearance in a session only once, until Disconnect
            // re-arms the check.
            if (checkForNewSelfPlayer && !justFoundSelfPlayer)
            {
                if (players.ContainsKey(uniqueSelfId))
                {
                    justFoundSelfPlayer = true;
                    checkForNewSelfPlayer = false;
                }
            }

        }

        /// <summary>
        /// Destroys the old avatar before changing avatarChoice, because destroyPlayerAvatar
        /// decides between hiding and OptiTrack destruction from the old choice. A name missing
        /// from the bundle map gives AvatarChoice.None, which makeVisiblePlayerAvatar shows nothing
        /// for.
        /// </summary>
        public void updatePlayerAvatar(Player player, string newAvatar)
        {
            // destroy previous/existing avatar
            destroyPlayerAvatar(player);

            //  set type of avatar
            if (AssetBundleLoaderManager.Instance.avatarNameToPrefabNameMap.ContainsKey(newAvatar))
            {
                player.playerDescription.avatarChoice = AssetBundleLoaderManager.Instance.avatarNameToPrefabNameMap[newAvatar].isSimple ?
                    AvatarChoice.Simple : AvatarChoice.Skeleton;
            }
            else
            {
                player.playerDescription.avatarChoice = AvatarChoice.None;
            }

            player.playerDescription.avatarChoiceString = newAvatar;
            //  create new avatar
            makeVisiblePlayerAvatar(player);
        }

        /// <summary>
        /// Shallow copy of the table: the dictionary is new, but the Player objects are shared with
        /// it.
        /// </summary>
        public Dictionary<long, Player> GetPlayersSnapshot()
        {
            return new Dictionary<long, Player>(players);
        }

        /// <summary>
        /// Id 0 is treated as "no player" even if such a key were present.
        /// </summary>
        public Player GetPlayer(long uniqueId)
        {
            if (uniqueId != 0 && players.ContainsKey(uniqueId))
            {
                return players[uniqueId];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the first player whose voiceName equals the given string, or null.
        /// </summary>
        public Player GetPlayerByVoiceName(string voiceName)
        {
            foreach (Player player in players.Values)
            {
                if (player.playerDescription.voiceName.Equals(voiceName))
                {
                    return player;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a GameObject named after the player under the ICE players root, attaches a
        /// Player component, and stores it under its unique id. Telemetry starts if connected, and
        /// the self player is wired to head telemetry and persisted state. Geometry is queued so
        /// that Update builds the visible avatar.
        /// </summary>
        private void addPlayer(PlayerDescription newPlayerDescription)
        {
            // create root Player instance
            Debug.Log("adding player: " + newPlayerDescription.uniqueId
                    + "\nFlurryID: " + newPlayerDescription.flurryIdentifier
                    + "\nVoiceID: " + newPlayerDescription.deviceUniqueId
                );

            GameObject gObj = new GameObject(newPlayerDescription.identifier);
            Player player = gObj.AddComponent<Player>();

            // Parented without keeping world position, then reset, so the player starts exactly at
            // the root's origin.
            player.transform.SetParent(EntityManager.Instance.getIcePlayersRootObject().transform, false);
            player.transform.localPosition = Vector3.zero;
            player.transform.localRotation = Quaternion.identity;

            player.SetPlayerDescription(newPlayerDescription);

            lock (players)
            {
                // The indexer replaces any existing entry with the same id instead of throwing.
                players[newPlayerDescription.uniqueId] = player;
            }

            if (connected)
            {
                lock (player)
                {
                    player.StartTelemetry(this);
                }
            }

            if (newPlayerDescription.uniqueId == uniqueSelfId)
            {
                // destroyPlayerAvatar unsubscribes this handler, so rebuilding the self player
                // does not leave duplicate subscriptions.
                player.head.TelemetryUpdated += SelfHead_TelemetryUpdated;

                UpdateSelfPlayerState(newPlayerDescription, player);
            }

            // Duplicates are skipped; Update makes the queued avatars visible and then applies the
            // tracking area rules to them.
            lock (updatePlayersGeometry)
            {
                if (!updatePlayersGeometry.Contains(player))
                {
                    updatePlayersGeometry.Add(player);
                }
            }
        }

        /// <summary>
        /// Copies the server's view of the self player into Settings, PlayerPrefs and the
        /// participant UI. Handedness is read from the player's stored description; when called
        /// from updatePlayer, that field still holds the previous value, because it is copied
        /// afterwards.
        /// </summary>
        private void UpdateSelfPlayerState(PlayerDescription newPlayerDescription, Player player)
        {
            Settings.setTrackingAreaName(newPlayerDescription.trackedAreaName);

            Settings.isHost = newPlayerDescription.isHost;
            PlayerPrefs.SetInt(PLAYER_PREFS_IS_HOST, Settings.isHost ? 1 : 0);

            Settings.isLeftHanded = player.playerDescription.handedness.Equals("left");

            // overwritten version is needed for next session
            PlayerPrefs.SetString(PLAYER_PREFS_AVATAR_CHOICE, newPlayerDescription.avatarChoiceString);

            PlayerPrefs.SetString(PREFS_PLAYER_NAME, newPlayerDescription.identifier);

            PlayerPrefs.SetFloat(PLAYER_PREFS_FAVORITE_COLOR_R, newPlayerDescription.color[0]);
            PlayerPrefs.SetFloat(PLAYER_PREFS_FAVORITE_COLOR_G, newPlayerDescription.color[1]);
            PlayerPrefs.SetFloat(PLAYER_PREFS_FAVORITE_COLOR_B, newPlayerDescription.color[2]);
            // Flushes all the preference writes above to storage in one call.
            PlayerPrefs.Save();

            ApplicationUIState.updateParticipant(uniqueSelfId);
            ApplicationUIState.updateParticipantColorIcon(new Color(
                newPlayerDescription.color[0],
                newPlayerDescription.color[1],
                newPlayerDescription.color[2]
            ));
            ApplicationUIState.updateParticipantName(newPlayerDescription.identifier);
        }

        /// <summary>
        /// Rebuilds every player with its current description. The list is copied first because
        /// removePlayer changes the dictionary. The self player is included, so its head handler is
        /// unsubscribed and subscribed again.
        /// </summary>
        public void updateAllPlayersTexture()
        {
            List<Player> playersCopy = new List<Player>();
            lock (players)
            {
                foreach (Player p in players.Values)
                {
                    playersCopy.Add(p);
                }
            }

            foreach (Player p in playersCopy)
            {
                removePlayer(p.playerDescription.uniqueId);
                addPlayer(p.playerDescription);
            }
        }


        /// <summary>
        /// Merges a fresh description into an existing player. identifierModified is computed
        /// before the name is overwritten at the end, and audio state is compared before it is
        /// copied. The avatar is rebuilt before the name tag is set, so the tag lands on the new
        /// avatar objects.
        /// </summary>
        private void updatePlayer(Player existingPlayer, PlayerDescription newPlayerDescription)
        {
            existingPlayer.SetColor(newPlayerDescription.color);

            bool identifierModified = !newPlayerDescription.identifier.Equals(existingPlayer.playerDescription.identifier);

            // special settings for the self player
            if (existingPlayer.playerDescription.uniqueId == uniqueSelfId)
            {
               
                UpdateSelfPlayerState(newPlayerDescription, existingPlayer);

                if (VivoxVoiceManager.Instance != null
                    && existingPlayer.playerDescription.audioState != newPlayerDescription.audioState)
                {
                    // Voice state changes only when the server's audio state differs from the one
                    // held locally for the self player.
                    VivoxVoiceManager.Instance.UpdateAudioState(newPlayerDescription.audioState);
                }

            }

            existingPlayer.playerDescription.audioState = newPlayerDescription.audioState;

            existingPlayer.playerDescription.trackedAreaName = newPlayerDescription.trackedAreaName;
            existingPlayer.playerDescription.isHost = newPlayerDescription.isHost;

            existingPlayer.playerDescription.handedness = newPlayerDescription.handedness;
 

            // Rebuilt only when the avatar string differs; color, area, host and handedness
            // updates never recreate geometry.
            if (!existingPlayer.playerDescription.avatarChoiceString.Equals(newPlayerDescription.avatarChoiceString))
            {
                updatePlayerAvatar(existingPlayer, newPlayerDescription.avatarChoiceString);
            }

            if (identifierModified)
            {
                // Update name tag

                if (newPlayerDescription.avatarChoice == AvatarChoice.Simple && existingPlayer.head != null)
                {
                    existingPlayer.SetNameTagText(existingPlayer.head.gameObject, newPlayerDescription.identifier);
                }

                if (newPlayerDescription.avatarChoice == AvatarChoice.Skeleton)
                {
                    OptitrackToFlurryStreamingClient optitrackClient = OptiTrackManager.Instance.getFlurryClientForPlayer(existingPlayer);
                    if (optitrackClient != null)
                    {
                        existingPlayer.SetNameTagText(optitrackClient.avatarObject, newPlayerDescription.identifier);
                    }
                }

            }

            existingPlayer.playerDescription.identifier = newPlayerDescription.identifier;

            // Keeps selfIdentifier in step with the server, so the next SendPlayerDescription does
            // not send an older name back.
            if (existingPlayer.playerDescription.uniqueId == uniqueSelfId)
            {
                selfIdentifier = newPlayerDescription.identifier;
            }


        }

        /// <summary>
        /// Players waiting for avatar geometry; addPlayer fills it and Update drains it, both under
        /// a lock on the list.
        /// </summary>
        private List<Player> updatePlayersGeometry = new List<Player>();
        /// <summary>
        /// Transitions whose fade ended in the previous LateUpdate; their normal materials are
        /// restored one frame later, at the top of the next LateUpdate.
        /// </summary>
        private List<CentralizedTelemetryService.TransitionData> finalFadeEffect = new List<CentralizedTelemetryService.TransitionData>();

        /// <summary>
        /// Static switches read by LateUpdate to choose the transition effects.
        /// </summary>
        public static bool transitionFadeEffect = true;
        public static bool transitionEffectSwirl = false;
        public static bool transitionEffectZipMove = false;

        /// <summary>
        /// Animates players changing stage. On first sight of a transition it records the start
        /// time, creates 20 trail objects if swirl is on, and starts transitioning on head and
        /// hands. For 3 seconds it fades and swirls, and afterwards it tears down and moves the
        /// player to the new stage.
        /// </summary>
        private void LateUpdate()
        {
            if (finalFadeEffect.Count > 0)
            {
                foreach (var transition in finalFadeEffect)
                {
                    transition.player.convertToNormalMaterial();
                }
                finalFadeEffect.Clear();
            }

            if (centralizedTelemetryService != null
                && centralizedTelemetryService.transitioningPlayers.Count > 0)  // highway to protocol change for players
            {
                // The transition map is locked while it is enumerated and pruned here.
                lock (centralizedTelemetryService.transitioningPlayers)
                {
                    List<long> playersToDelete = new List<long>();

                    foreach (CentralizedTelemetryService.TransitionData transition in centralizedTelemetryService.transitioningPlayers.Values)
                    {
                        // Radius in metres of the swirl circle around the head.
                        float extent = 0.4f;
                        // A null list marks a transition not yet started; the list is set back to
                        // null when the transition ends.
                        if (transition.list == null)
                        {
                            transition.startTime = Time.time;
                            // Always 20 slots; without swirl they stay empty and are only passed
                            // to Destroy at the end.
                            transition.list = new GameObject[20];

                            if (transitionEffectSwirl)
                            {
                                Vector3 startingHeadPosition;
                                if (transition.player.telemetryStarted && transition.player.playerDescription.avatarChoice == AvatarChoice.Skeleton)
                                {
                                    startingHeadPosition = OptiTrackManager.Instance.getFlurryClientForPlayer(transition.player).AvatarAttachPoint.position;
                                }
                                else
                                {
                                    startingHeadPosition = transition.player.head.transform.position;
                                }
                                for (int i = 0; i < transition.list.Length; i++)
                                {
                                    transition.list[i] = Instantiate<GameObject>(EntityManager.Instance.TrailLinePrefab);
                                    transition.list[i].SetActive(false);

                                    // Each trail starts at floor height, extent metres along +x
                                    // from the head.
                                    transition.list[i].transform.position = new Vector3(startingHeadPosition.x + extent, 0, startingHeadPosition.z);
                                    transition.list[i].transform.rotation = Quaternion.identity;
                                }
                            }
                            transition.player.head.startTransitioning(transition);
                            if (transition.player.handLeft != null)
                            {
                                transition.player.handLeft.startTransitioning(transition);
                            }
                            if (transition.player.handRight != null)
                            {
                                transition.player.handRight.startTransitioning(transition);
                            }

                            if (transitionFadeEffect)
                            {
                                transition.player.convertToFadeMaterial();
                            }
                        }
                        else
                        {
                            float elapsed = Time.time - transition.startTime;
                            if (elapsed < 3)
                            {
                                if (transitionFadeEffect)
                                {
                                    // Fade goes linearly from 1 to 0 over three seconds; for
                                    // example, elapsed 1.5 s gives 0.5.
                                    float f = 1f - (elapsed / 3f);
                                    transition.player.updateFadeMaterial(f);
                                }

                                if (transitionEffectSwirl)
                                {
                                    Vector3 startingHeadPosition;
                                    if (transition.player.telemetryStarted && transition.player.playerDescription.avatarChoice == AvatarChoice.Skeleton)
                                    {
                                        startingHeadPosition = OptiTrackManager.Instance.getFlurryClientForPlayer(transition.player).AvatarAttachPoint.position;
                                    }
                                    else
                                    {
                                        startingHeadPosition = transition.player.head.transform.position;
                                    }
                                    // Height range in metres that each trail bounces through.
                                    float proportion = 1.9f;
                                    for (int w = 0; w < transition.list.Length; w++)
                                    {
                                        transition.list[w].SetActive(true);

                                        // Each trail is offset by 0.71 turns and circles the head
                                        // once per second of elapsed time at radius extent.
                                        float wavelen = elapsed + w * 0.71f;
                                        float xx = extent * Mathf.Cos(wavelen * 3.1415927f * 2);
                                        // A triangle wave in height: the value rises at 0.73 × 1.9
                                        // ≈ 1.39 m/s, and each trail is offset by 0.095 m. The
                                        // loop counts how many full 1.9 m spans have passed: an
                                        // even count climbs (mod 1.9) and an odd count descends.
                                        // For example, 2.5 gives cnt 1 and a height of 1.9 − 0.6 =
                                        // 1.3.
                                        float trailingY = (elapsed * 0.73f + w * 0.05f) * proportion;
                                        float swh = trailingY;
                                        int cnt = 0;
                                        while (swh > proportion)
                                        {
                                            swh -= proportion;
                                            cnt++;
                                        }
                                        if (cnt % 2 == 0)
                                        {
                                            trailingY = trailingY % proportion;
                                        }
                                        else
                                        {
                                            trailingY = proportion - (trailingY % proportion);
                                        }
                                        float zz = extent * Mathf.Sin(wavelen * 3.1415927f * 2);
                                        transition.list[w].transform.position = new Vector3(startingHeadPosition.x + xx, trailingY, startingHeadPosition.z + zz);
                                    }
                                }
                            }
                            else
                            {
                                // Finished ids are collected and removed after the loop, since the
                                // dictionary cannot change while its Values are enumerated.
                                playersToDelete.Add(transition.player.playerDescription.uniqueId);
                                for (int i = 0; i < transition.list.Length; i++)
                                {
                                    Destroy(transition.list[i]);
                                }
                                transition.list = null;
                                transition.player.head.stopTransitioning();
                                if (transition.player.handLeft != null)
                                {
                                    transition.player.handLeft.stopTransitioning();
                                }
                                if (transition.player.handRight != null)
                                {
                                    transition.player.handRight.stopTransitioning();
                                }

                                if (transitionFadeEffect)
                                {
                                    // The material swap is left to the next LateUpdate, so the
                                    // final faded frame is shown once first.
                                    finalFadeEffect.Add(transition);
                                }
                                // The stage id changes only at the end of the three seconds, so
                                // ghosts and stage placement use the old stage until then.
                                transition.player.stageId = transition.newStageId;
                            }
                        }
                    }

                    // finished transitions are cleared out here, to prevent leakage
                    if (playersToDelete.Count > 0)
                    {
                        foreach (long key in playersToDelete)
                        {
                            centralizedTelemetryService.transitioningPlayers.Remove(key);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Per frame: run a pending Connect, build queued avatars, sweep and place ghosts, open the
        /// profile UI once, flush throttled telemetry, process incoming messages, and finally run a
        /// pending cleanup.
        /// </summary>
        void Update()
        {
            // doConnect is static, so any code can request a connection; it is cleared before
            // Connect so the request runs only once.
            if( doConnect && ClientChooser.allowConnect && Settings.captureInGameMode)
            {
                doConnect = false;
                
                Connect(); 
            }

            if (updatePlayersGeometry.Count > 0)
            {
                Debug.Log("Updating Players " + updatePlayersGeometry.Count);
            
                lock (updatePlayersGeometry)
                {
                    foreach (Player player in updatePlayersGeometry)
                    {
                        // Visibility is set first, and updatePlayerTrackingArea may then hide the
                        // avatar again for AR players sharing the area.
                        makeVisiblePlayerAvatar(player);
                        updatePlayerTrackingArea(player);
                    }
                    updatePlayersGeometry.Clear();
                }
            }

            // Ghosts are swept each frame: every id is flagged unused, FindOrCreateGhostForPlayer
            // unflags the ones still needed, and DeleteUnusedGhosts destroys the rest. So when not
            // CONNECTED, all ghosts are deleted.
            FlagGhostsAsUnused();

            if (ConnectionManager.Instance.State == ConnectionState.CONNECTED)
            {
                // place ghost avatars for players on other stages
                Player selfPlayer = GetSelf();
                lock (players)
                {
                    foreach (Player player in players.Values)
                    {
                        // be sure any optiTrack avatars get put on the right stage
                        OptiTrackManager.Instance.putAvatarUnderRightStage(player);

                        // A ghost is shown only for another simple-avatar player in the same
                        // tracking area who stands on a different stage. The self player's current
                        // destination must be a stage with an id other than −1 or −999.
                        VRDestination destination = EntityManager.Instance.getVRDestination(player.stageId);
                        if (  player != selfPlayer 
                            && selfPlayer != null
                            && destination != null 
                            && Settings.areTrackingAreasTheSame(selfPlayer.playerDescription.trackedAreaName, player.playerDescription.trackedAreaName)
                            && EntityManager.Instance.CurrentVRDestId != -1L 
                            && EntityManager.Instance.CurrentVRDestId != -999L
                            && EntityManager.Instance.IsCurrentVRDestAStage
                            && player.stageId != EntityManager.Instance.CurrentVRDestId 
                            && destination.destinationType == VRDestination.VRDestinationType.VR_STAGE
                            && player.playerDescription.avatarChoice == AvatarChoice.Simple)
                        {
                            // don't show a ghost avatar for skeleton participants because they can 
                            // receive the same actual content in another way
                            TelemeteredObject ghost = FindOrCreateGhostForPlayer(player);
                            // Null when EntityManager has no avatar, in which case no ghost is
                            // placed this frame.
                            if (ghost != null)
                            {
                                // since we are on different stages, this will generate a displaced ghost object
                                SetGhostRelativePosition(player, ghost, selfPlayer);
                            }
                        }
                    }
                }
            }



            DeleteUnusedGhosts();

            if (justFoundSelfPlayer)
            {
                justFoundSelfPlayer = false;

                if (Settings.demosAndShows)
                {
                    // initial UI state config
                    
                    if ( ClientChooser.isWindowedARClient() )
                    {
                        // iOS auto switch to Profile UI
                        MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.UserProfile);
                    } 
                    else if (ClientChooser.GetClientType() != ClientChooser.ClientType.WMR && 
                            ClientChooser.GetClientType() != ClientChooser.ClientType.HOLOLENS && 
						   ClientChooser.GetClientType() != ClientChooser.ClientType.ANDROID_VR)
                    {
                        // UI Window on Desktop for Demo
                        ZENBEVIO.UI.DesktopUI.Instance.ProfileUI.Show();
                    }
                }
            }

            // Throttles flushes to at most ICE_FLURRY_FRAMERATE per second; queued items
            // accumulate between flushes.
            bool doIt = Time.time - lastICEflurrySendTime > TIME_BETWEEN_ICEFLURRY_PACKETS;

            if (doIt)
            {
                lock (telemetryDataWaitingToSend)
                {
                    // Sends only when there are between 1 and 99 queued items and a service
                    // exists; the queue is cleared in every case.
                    if (centralizedTelemetryService != null
                        && telemetryDataWaitingToSend.Count > 0
                        && telemetryDataWaitingToSend.Count < MAX_PACKETS_PER_FRAME)
                    {
                        // Store information to send us to same stage on reconnect (for ICEflurry)
                        telemetryDataWaitingToSend.Add(
                            new StageDatum(EntityManager.Instance.CurrentVRDestId,
                            EntityManager.Instance.lastOffStageLocation,
                            EntityManager.Instance.lastOffStageRotation)
                        );

                        // Send all room scale telemetry updates together as one packet
                        centralizedTelemetryService.SendSelfPacket(telemetryDataWaitingToSend.ToArray());
                    }
                    telemetryDataWaitingToSend.Clear();
                }

                // The timer resets even when nothing was sent.
                lastICEflurrySendTime = Time.time;
            }




            if (centralizedTelemetryService != null)
            {
                // process any new messages
                centralizedTelemetryService.ProcessPendingMessages();
            }

            // Cleanup runs here, on the main thread, after the connection-state handler has set
            // the flag.
            if (doCleanup)
            {
                Cleanup();
                doCleanup = false;
            }
        }

        /// <summary>
        /// Ghosts of remote players on other stages, keyed by the remote player's unique id.
        /// </summary>
        private Dictionary<long, TelemeteredObject> ghosts = new Dictionary<long, TelemeteredObject>();
        /// <summary>
        /// Rebuilt each frame by FlagGhostsAsUnused; ids still listed when DeleteUnusedGhosts runs
        /// are destroyed.
        /// </summary>
        private List<long> unusedGhostIds = new List<long>();

        private void FlagGhostsAsUnused()
        {
            unusedGhostIds.Clear();
            foreach (long k in ghosts.Keys)
            {
                unusedGhostIds.Add(k);
            }
        }

        /// <summary>
        /// Marks the player's ghost as in use and returns it, creating one on first need. A new
        /// ghost is built from copies of the head and body of the player's cached avatar prefab,
        /// with ghost materials that keep the original textures. Only the head gets the player's
        /// color and GhostOpacity.
        /// </summary>
        private TelemeteredObject FindOrCreateGhostForPlayer(Player player)
        {
            unusedGhostIds.Remove(player.playerDescription.uniqueId);

            TelemeteredObject ghost = null;
            if (ghosts.TryGetValue(player.playerDescription.uniqueId, out ghost))
            {
                return ghost;
            }
            else
            {
                if (EntityManager.Instance.hasAvatar())
                {
                    // create an object
                    GameObject gObj = new GameObject(player.playerDescription.uniqueId + "-ghost");
                    gObj.transform.SetParent(EntityManager.Instance.getIcePlayersRootObject().transform, false);
                    ghost = gObj.AddComponent<TelemeteredObject>();


                    // Get the head and body (main parts)
                    GameObject prefabASOriginal = AssetBundleLoaderManager.InstantiateFromCache(
                                    AssetBundleLoaderManager.BundleType.Avatar,
                                    player.playerDescription.avatarChoiceString);

                    GameObject ghostHead = prefabASOriginal.GetComponent<SimpleAvatarGeometryContainer>()
                        .GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.Head);
                    GameObject ghostBody = prefabASOriginal.GetComponent<SimpleAvatarGeometryContainer>()
                        .GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.Body);

                    // Save textures
                    Texture ghostHeadTexture = ghostHead.GetComponentInChildren<MeshRenderer>().material.mainTexture;
                    Texture ghostBodyTexture = ghostBody.GetComponentInChildren<MeshRenderer>().material.mainTexture;

                    // replace material of components
                    GameObjectUtilities.setMaterialAndColor(ghostHead, GhostIceCreamMaterial, player.playerDescription.color, GhostOpacity, ghostHeadTexture);
                    GameObjectUtilities.setMaterial(ghostBody, GhostConeMaterial, ghostBodyTexture);

                    // assign the head and body to ghost instance
                    ghost.assignParts(new GameObject[] { ghostHead, ghostBody },true);

                    // TryGetValue above found no entry, so Add cannot hit a duplicate key here.
                    ghosts.Add(player.playerDescription.uniqueId, ghost);

                    return ghost;
                }
                else
                {
                    return null;
                }

            }
        }

        /// <summary>
        /// Maps the remote head's offset from its stage eye into the self stage. The offset is
        /// rotated from the remote stage's dir to the self stage's dir and added to the self eye.
        /// For example, with remote dir +z and self dir +x, an offset of (0,0,1) becomes (1,0,0).
        /// The rotation uses the separate getUnityDirection vectors.
        /// </summary>
        private void SetGhostRelativePosition(Player remotePlayer, TelemeteredObject ghost, Player selfPlayer)
        {

            // return object at correct relative position
            long remoteStageId = remotePlayer.stageId;

            long selfStageId = EntityManager.Instance.CurrentVRDestId;

            VRDestination remoteStage = EntityManager.Instance.getVRDestination(remoteStageId);
            VRDestination selfStage = EntityManager.Instance.getVRDestination(selfStageId);

            // If either stage cannot be found, the ghost keeps its last position.
            if (remoteStage != null && selfStage != null)
            {
                Vector3 ghostCenterRelative = remotePlayer.head.Position - remoteStage.eye;
                Vector3 remoteAntemeridianDirection = remoteStage.getUnityDirection();
                Vector3 selfAntemeridianDirection = selfStage.getUnityDirection();

                Quaternion directionalRotationalOffset = Quaternion.FromToRotation(
                    remoteAntemeridianDirection,
                    selfAntemeridianDirection
                );


                Vector3 remoteDir = remoteStage.dir;
                Vector3 selfDir = selfStage.dir;

                Quaternion ghostDirectionOfRotation = Quaternion.FromToRotation(
                    remoteDir,
                    selfDir
                );

                Vector3 selfEye = selfStage.eye;

                Vector3 ghostCenterDesired = ghostDirectionOfRotation * ghostCenterRelative + selfEye;



                ghost.UpdateTelemetryData(System.DateTime.UtcNow,
                    ghostCenterDesired,
                    directionalRotationalOffset * remotePlayer.head.transform.rotation,
                    false);

            }

        }

        /// <summary>
        /// Destroys each ghost still flagged unused and drops its entry; Remove on an absent key
        /// does nothing.
        /// </summary>
        private void DeleteUnusedGhosts()
        {
            // delete any ghosts that are no longer used
            foreach (long uniqueId in unusedGhostIds)
            {
                TelemeteredObject ghost = null;
                if (ghosts.TryGetValue(uniqueId, out ghost))
                {
                    Destroy(ghost.gameObject);
                }

                ghosts.Remove(uniqueId);
            }

        }


        /// <summary>
        /// Static connect request consumed by Update once ClientChooser.allowConnect and
        /// Settings.captureInGameMode are both true.
        /// </summary>
        public static bool doConnect = false;

        /// <summary>
        /// Set by the connection-state handler and consumed by Update, which calls Cleanup.
        /// </summary>
        private bool doCleanup = false;

        /// <summary>
        /// Ends the session if needed, hides or destroys every avatar, and empties the table, so
        /// the next roster starts from nothing.
        /// </summary>
        private void Cleanup()
        {
            Debug.Log("MultiplayerManager.Cleanup()");

            if (connected)
            {
                Disconnect();
            }

            lock (players)
            {
                foreach (Player player in players.Values)
                {
                    destroyPlayerAvatar(player);
                }

                players.Clear();
            }

        }


        void OnApplicationQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Clears connected first, so roster updates are dropped from here on, then stops the
        /// telemetry service and calls Remove on each player under its lock. Players stay in the
        /// table until Cleanup clears it. checkForNewSelfPlayer is re-armed for the next session.
        /// </summary>
        public void Disconnect()
        {
            connected = false;

            if (centralizedTelemetryService != null)
            {
                centralizedTelemetryService.Disconnect();
                centralizedTelemetryService = null;
            }

            Debug.Log("Stopping telemetry...");

            lock (players)
            {
                foreach (var kvp in players)
                {
                    lock (kvp.Value)
                    {
                        kvp.Value.Remove();
                    }
                }
            }

            Debug.Log("Telemetry stopped");
            telemetryIsStopped = true;

            checkForNewSelfPlayer = true;
        }

        /// <summary>
        /// On a Rift client with self telemetry coming from flurry, the camera target follows the
        /// tracked head. Local up is treated as forward, and the heading is atan2(x, y) in degrees.
        /// For example, forward (1,0,0) gives 90° and (0,1,0) gives 0°.
        /// </summary>
        private void SelfHead_TelemetryUpdated(TelemetryDatum telemetryDatum, bool originalContent = false)
        {
            if (Settings.selfTelemetryFromFlurry && ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT)
            {
                CameraWrangler cameraWrangler = CameraWrangler.Instance;
                if (cameraWrangler != null)
                {
                    // transform quaternion to orientation
                    // assume UP in local coordinates is forward
                    Vector3 offsetForward = telemetryDatum.orientation * Vector3.up;
                    // rotation in X determines heading, as seen from top (round clock)
                    float headingInDegrees = Mathf.Atan2(offsetForward.x, offsetForward.y) * 180.0f / Mathf.PI;
                    cameraWrangler.UpdateTargetICETelemetry(telemetryDatum.position, headingInDegrees);
                }
            }


            TelemetryUpdated(telemetryDatum, false);
        }

        /// <summary>
        /// Triggers cleanup only on a transition into DISCONNECTED from another state, so repeated
        /// DISCONNECTED notices do not re-trigger it.
        /// </summary>
        private void ConnectionManager_Instance_ConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source)
        {
            if (newState == ConnectionState.DISCONNECTED && oldState != ConnectionState.DISCONNECTED)
            {
                doCleanup = true;
            }
        }

        /// <summary>
        /// Queues a datum for the next flush only for original content while a service exists. Any
        /// queued datum with the same effectorType is dropped first, so each batch carries only the
        /// newest datum per effector. The backward loop keeps RemoveAt from skipping entries.
        /// </summary>
        public void TelemetryUpdated(TelemetryDatum telemetryDatum, bool originalContent = false)
        {
            if (originalContent && centralizedTelemetryService != null)
            {
                lock (telemetryDataWaitingToSend)
                {
                    for (int i = telemetryDataWaitingToSend.Count - 1; i >= 0; i--)
                    {
                        TelemetryDatum oldDatum = (TelemetryDatum)telemetryDataWaitingToSend[i];
                        if (oldDatum.effectorType == telemetryDatum.effectorType)
                        {
                            telemetryDataWaitingToSend.RemoveAt(i);
                        }
                    }

                    telemetryDataWaitingToSend.Add(telemetryDatum);
                    
                }
            }

        }


        /// <summary>
        /// Typed as object because a sent batch mixes TelemetryDatum items with a trailing
        /// StageDatum. It is locked by both TelemetryUpdated and Update.
        /// </summary>
        public List<object> telemetryDataWaitingToSend = new List<object>();


        /// <summary>
        /// Simple avatars are hidden through the Player; other avatars through OptiTrackManager,
        /// which is told whether this is the self player. Players with AvatarChoice.None are left
        /// alone.
        /// </summary>
        public void hidePlayerAvatar(Player player)
        {
            if (player.playerDescription.avatarChoice != AvatarChoice.None)
            {
                if (player.playerDescription.avatarChoice == AvatarChoice.Simple)
                {
                    // hide head or child components
                    player.SetVisible(false);
                }
                else
                {
                    OptiTrackManager.Instance.SetVisibleOptiTrackAvatar(player, false, player.playerDescription.uniqueId == uniqueSelfId);
                }
            }
        }

        /// <summary>
        /// Simple avatars are only hidden, while skeleton avatars are destroyed through
        /// OptiTrackManager. For the self player, the head telemetry handler is also unsubscribed.
        /// </summary>
        public void destroyPlayerAvatar(Player player)
        {
            if (player.playerDescription.uniqueId == uniqueSelfId)
            {
                if (player.head != null)
                {
                    player.head.TelemetryUpdated -= SelfHead_TelemetryUpdated;
                }
            }

            if (player.playerDescription.avatarChoice != AvatarChoice.None)
            {
                // need to cancel rendering of either full gameObject for a simple player or prefab skeleton for
                // a skeleton player
                if (player.playerDescription.avatarChoice == AvatarChoice.Simple)
                {
                    // hide head or child components
                    player.SetVisible(false);
                }
                else
                {
                    OptiTrackManager.Instance.DestroyOptiTrackAvatar(player);
                }
            }
        }

        /// <summary>
        /// Re-parents every avatar under its current stage while StagesChanged is true, then sets
        /// it back to false.
        /// </summary>
        public void stagesUpdated()
        {
            // disable parenting changes temporarily
            OptiTrackManager.Instance.StagesChanged = true;

            lock (players)
            {
                foreach (Player p in players.Values)
                {
                    OptiTrackManager.Instance.putAvatarUnderRightStage(p);
                }
            }

            // reenable parenting changes now that update is complete
            OptiTrackManager.Instance.StagesChanged = false;
        }

        /// <summary>
        /// Shows an avatar unless this is an AR client sharing the player's tracking area without
        /// permission to see avatars there. When shown, renderers on the Default layer move to
        /// HideFromThumbnailsAndReflections. The self player's simple avatar is never shown. The
        /// self skeleton avatar is passed to OptiTrackManager with isSelf, and its controllers are
        /// hidden whether or not the condition passed.
        /// </summary>
        public void makeVisiblePlayerAvatar(Player player)
        {
            bool isSelf = player.playerDescription.uniqueId == uniqueSelfId;

            // Equivalent to: not an AR player, or allowed to see avatars, or in a different
            // tracking area.
            if (!Settings.isARPlayer || Settings.allowARPlayerToSeeAvatarsInSameSpace 
                || (Settings.isARPlayer && !Settings.areTrackingAreasTheSame(Settings.getTrackingAreaName(), player.playerDescription.trackedAreaName))
                )
            {
                int defaultLayer = LayerMask.NameToLayer("Default");

                // loop through components to adjust avatar visibility
                foreach(Renderer r in player.GetComponentsInChildren<Renderer>()) {
                    if(r.gameObject.layer == defaultLayer) {
                        r.gameObject.layer = LayerMask.NameToLayer("HideFromThumbnailsAndReflections");
                    }
                }

                if (player.playerDescription.avatarChoice != AvatarChoice.None)
                {
                    // need to set visibility of either avatar and prefab skeleton
                    if (player.playerDescription.avatarChoice == AvatarChoice.Simple)
                    {
                        if (!isSelf)
                        {
                            // show head or child components
                            player.SetVisible(true);

                            // The circle is added under the player, following the head;
                            // addSocialDistanceCircleToObject skips it if one is already present.
                            addSocialDistanceCircleToObject(player.gameObject.transform, player.head.gameObject);

                        }
                    }
                    else
                    {   // show child objects
                        OptiTrackManager.Instance.SetVisibleOptiTrackAvatar(player, true, isSelf);
                    }
                }
            }

            if (isSelf && UserInteractionManager.Instance != null
                && player.playerDescription.avatarChoice == AvatarChoice.Skeleton
                )
            {
                // If a skeleton player is playing from another device (Rift, HL2, WMR),
                // don't draw weird controllers on the screen
                UserInteractionManager.Instance.HideControllers();
            }
        }

        /// <summary>
        /// Returns null until a nonzero self id is set and the server has listed that player.
        /// </summary>
        public Player GetSelf()
        {
            Player result;
            if (uniqueSelfId != 0 && players.TryGetValue(uniqueSelfId, out result))
            {
                return result;
            }
            else
            {
                return null;
            }
        }

        public PlayerDescription GetSelfPlayerDescription()
        {
            Player result;
            if (uniqueSelfId != 0 && players.TryGetValue(uniqueSelfId, out result))
            {
                return result.playerDescription;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// White is returned when the self player is not known yet.
        /// </summary>
        public Color GetSelfColor()
        {
            PlayerDescription pd = GetSelfPlayerDescription();
            if(pd != null)
            {
                float[] c = pd.color;
                return new Color(c[0], c[1], c[2]);
            }

            return new Color(1f, 1f, 1f); // unknown
        }

        /// <summary>
        /// A nonzero Settings.FlurryIdentifierOverride wins; otherwise the server-assigned self id
        /// is used.
        /// </summary>
        public long GetSelfFlurryIdentifier()
        {
            if (Settings.FlurryIdentifierOverride != 0L)
            {
                return Settings.FlurryIdentifierOverride;
            }
            else
            {
                return uniqueSelfId;
            }
        }

        /// <summary>
        /// Sends the self id, name, player type, device type and the saved favorite color, or a
        /// null color if none was ever saved. It does nothing in direct-to-ICE mode.
        /// </summary>
        public void SendPlayerDescription()
        {
            if (Settings.connectDirectlyToICE)
            {
                // don't process Server-provided Communications
                return;
            }

            lock (players)
            {
                float[] color = null;
                if (PlayerPrefs.HasKey(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_R))
                {
                    color = new float[3];
                    color[0] = PlayerPrefs.GetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_R);
                    color[1] = PlayerPrefs.GetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_G);
                    color[2] = PlayerPrefs.GetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_B);
                }

                ((UpdatePlayerDescriptionCommandInvoker)ConnectionManager.Instance
                    .getCommand(typeof(UpdatePlayerDescriptionCommandInvoker)))
                    .updatePlayerDescription(this.uniqueSelfId, selfIdentifier, playerType, Settings.deviceType,
                        color);
            }
        }

        /// <summary>
        /// Works only once the self player is in the table. It sends the new color with the current
        /// name, applies it locally and refreshes the participant UI. The color PlayerPrefs keys
        /// are not written here; UpdateSelfPlayerState writes them when a self description is
        /// applied.
        /// </summary>
        public void UpdateSelfColor(Color newColor)
        {
            lock (players)
            {
                if (players != null && uniqueSelfId != 0 && players.ContainsKey(uniqueSelfId))
                {
                    Player self = players[uniqueSelfId];

                    // Send new color to other devices
                    float[] color = new float[3];
                    color[0] = newColor.r;
                    color[1] = newColor.g;
                    color[2] = newColor.b;

                    ((UpdatePlayerDescriptionCommandInvoker)ConnectionManager.Instance
                        .getCommand(typeof(UpdatePlayerDescriptionCommandInvoker)))
                        .updatePlayerDescription(this.uniqueSelfId, selfIdentifier, playerType, Settings.deviceType,
                            color);

                    // Update Self Locally
                    self.SetColor(color);

                    // Refreshing participants in UI settings
                    ApplicationUIState.updateParticipant(uniqueSelfId);
                    ApplicationUIState.updateParticipantColorIcon(newColor);

                }
            }
        }

        /// <summary>
        /// Uses the self player's description once it is known. Before that it falls back to
        /// Settings and the audio state saved in PlayerPrefs, defaulting to NORMAL.
        /// </summary>
        public void SendIcePresenceUpdate()
        {
            UpdateIcePresenceInfoCommandInvoker command = (UpdateIcePresenceInfoCommandInvoker)
                ConnectionManager.Instance.getCommand(typeof(UpdateIcePresenceInfoCommandInvoker));

            // Info about tracking space, stage and skeleton data in calibration
            PlayerDescription selfPlayer = GetSelfPlayerDescription();
            if (selfPlayer != null)
            {
                command.updateIcePresenceInfo(GetSelfFlurryIdentifier(),
                    selfPlayer.trackedAreaName,
                    selfPlayer.skeletonName,
                    selfPlayer.avatarChoiceString,
                    AssetBundleLoaderManager.getAvailableAvatars(),
                    selfPlayer.audioState.ToString()
                );
            } else
            {

                command.updateIcePresenceInfo(GetSelfFlurryIdentifier(),
                    Settings.getTrackingAreaName(),
                    Settings.skeletonName,
                    Settings.avatarChoiceString,
                    AssetBundleLoaderManager.getAvailableAvatars(),
                    PlayerPrefs.GetString(VivoxVoiceManager.PLAYER_PREFS_AUDIO_STATE, AudioStateType.NORMAL.ToString())
                );
            }
        }

        /// <summary>
        /// The height is saved as a string under "HeadHeight", which UseAverageArmDistances reads
        /// back. It is applied to the head only if the self player already exists.
        /// </summary>
        public void OverrideSelfHeadHeight(int newHeightInInches)
        {
            // Save persistently
            PlayerPrefs.SetString("HeadHeight", newHeightInInches.ToString());
            PlayerPrefs.Save();

            // Update locally
            Player self = null;
            if (players.TryGetValue(uniqueSelfId, out self))
            {
                self.head.OverrideHeight(newHeightInInches);
            }
        }

        /// <summary>
        /// Unlike the inch version, this value is not saved and is lost at the next session.
        /// </summary>
        public void OverrideSelfHeadHeightInMeters( float newHeightInMeters)
        {

            // Update locally
            Player self = null;
            if (players.TryGetValue(uniqueSelfId, out self))
            {
                self.head.OverrideHeightInMeters(newHeightInMeters);
            }
        }


        /// <summary>
        /// Depth-first search that returns the first object with the given name, checking the
        /// object itself before its children. A null root returns null.
        /// </summary>
        public GameObject findChildRecursive(GameObject gameObject, string name)
        {
            if (gameObject == null)
            {
                return null;
            }

            if (gameObject.name.Equals(name))
            {
                return gameObject;
            }

            int childCount = gameObject.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                Transform child = gameObject.transform.GetChild(i);

                if (child.gameObject.name.Equals(name))
                {
                    return child.gameObject;
                }

                GameObject foundNestedChild = findChildRecursive(child.gameObject, name);
                if (foundNestedChild != null)
                {
                    return foundNestedChild;
                }
            }

            return null;

        }

        /// <summary>
        /// Does nothing until the self description is known. For other players it updates voice
        /// muting. A player in the same area is hidden only for AR clients without permission and
        /// is otherwise left as it is; a player in a different area is made visible. For the self
        /// player, the area is saved as the last one used.
        /// </summary>
        public void updatePlayerTrackingArea(Player player)
        {
            PlayerDescription selfDescription = GetSelfPlayerDescription();
            if (selfDescription == null)
            {
                return;
            }

            if (selfDescription.uniqueId != player.playerDescription.uniqueId)
            {
                // Avoid audio problems for the Player's audio
                // based on whether we're in a presentation or demo area
                if (VivoxVoiceManager.Instance != null)
                {
                    VivoxVoiceManager.Instance.MuteOrUnmutePositionalPlayer(player);
                }

                // Control visibility of each player based on whether we care
                if (Settings.areTrackingAreasTheSame(selfDescription.trackedAreaName, player.playerDescription.trackedAreaName))
                {
                    if (Settings.isARPlayer && !Settings.allowARPlayerToSeeAvatarsInSameSpace)
                    {
                        hidePlayerAvatar(player);
                    }
                }
                else
                {
                    makeVisiblePlayerAvatar(player);
                }
            }
            else
            {
                // Save last value to configure
                PlayerPrefs.SetString(MultiplayerManager.LAST_TRACKING_AREA, selfDescription.trackedAreaName);
                PlayerPrefs.Save();
            }
        }

        /// <summary>
        /// Hides or destroys the avatar before Remove and before the dictionary entry goes, so the
        /// self handler can still be unsubscribed from a live head. An id that is not in the table
        /// throws KeyNotFoundException from the indexer.
        /// </summary>
        private void removePlayer(long uniqueId)
        {
            Debug.Log("removing player" + uniqueId);

            // destroy model
            lock (players)
            {
                Player player = players[uniqueId];
                destroyPlayerAvatar(player);

                player.Remove();

                players.Remove(uniqueId);

                // remove refs to objects we don't want to hold onto
                OptiTrackManager.Instance.RemovePlayer(uniqueId);

                if (ClientChooser.isWindowedARClient()
                        && BluetoothManager.Instance != null)
                {
                    BluetoothManager.Instance.resetDevice(uniqueId);
                }

            }
        }

        #region Self EstimateHeadPosition

        /// <summary>
        /// Set Head Height Using Arm Length With No External Angle Tracker
        /// </summary>
        /// <param name="value"></param>
        public void SetSelfArmDistance(float value)
        {
            // ClearSelfArmDistances resets HasSelfArmDistance to false, so the flag is set after
            // it. EstimateHeadPosition then takes the single-distance branch.
            selfArmDistance = value;

            ClearSelfArmDistances();
            HasSelfArmDistance = true;
        }

        /// <summary>
        /// Clears both the angle table and the single-distance flag, so EstimateHeadPosition
        /// returns the device position unchanged until new data arrives.
        /// </summary>
        public void ClearSelfArmDistances()
        {
            selfArmDistancesByAngle.Clear();
            hasArmDistancesByAngle = false;
            HasSelfArmDistance = false;
        }

        /// <summary>
        /// Loads a default calibration from Settings, pairing AverageArmAngles[i] with
        /// AverageArmLengths[i], so the lengths array must be at least as long as the angles array.
        /// The saved head height is then applied again; a value that does not parse is ignored.
        /// </summary>
        public void UseAverageArmDistances()
        {
            ClearSelfArmDistances();

            for (int i = 0; i < Settings.AverageArmAngles.Length; i++)
            {
                AddSelfArmDistance(Settings.AverageArmAngles[i], Settings.AverageArmLengths[i]);
            }

            string persistedHeightInInches = PlayerPrefs.GetString("HeadHeight");
            if (!string.IsNullOrEmpty(persistedHeightInInches))
            {
                int value = 0;
                if (Int32.TryParse(persistedHeightInInches, out value))
                {
                    OverrideSelfHeadHeight(value);
                }
            }
        }

        /// <summary>
        /// Appends a pair and re-sorts, so the table stays ascending by angle; duplicate angles are
        /// kept.
        /// </summary>
        public void AddSelfArmDistance(float angle, float distance)
        {
            selfArmDistancesByAngle.Add(new AngleDistancePair(angle, distance));
            selfArmDistancesByAngle.Sort();
            hasArmDistancesByAngle = true;
        }

        /// <summary>
        /// One line per table entry, such as "45 degrees: 0.62", in the current culture's number
        /// format. Returns an empty string when no table exists.
        /// </summary>
        public string GetSelfArmDistancesAsString()
        {
            if (hasArmDistancesByAngle)
            {
                System.Text.StringBuilder builder = new System.Text.StringBuilder();
                for (int i = 0; i < selfArmDistancesByAngle.Count; i++)
                {
                    builder.Append(selfArmDistancesByAngle[i].angle.ToString("F0"));
                    builder.Append(" degrees: ");
                    builder.Append(selfArmDistancesByAngle[i].distance.ToString("F2"));
                    builder.Append('\n');
                }
                return builder.ToString();
            }
            return "";
        }

        private float selfArmDistance;

        /// <summary>
        /// Returns the device position moved along the device's local −Y axis by an arm distance.
        /// With a table, the distance is interpolated by pitch; otherwise the single distance is
        /// used, and with neither the position is returned unchanged.
        /// </summary>
        public Vector3 EstimateHeadPosition(Vector3 devicePosition, Quaternion deviceOrientation)
        {
            if (hasArmDistancesByAngle)
            {
                // eulerAngles.x is in 0..360; values above 180 are shifted so pitch falls in
                // −180..180. For example, 350 becomes −10.
                float orientationAngle = deviceOrientation.eulerAngles.x;
                if (orientationAngle > 180)
                {
                    orientationAngle -= 360;
                }

                float distance = 0;

                int spot = 0;
                // spot ends at the first entry whose angle is not below the pitch, or at Count if
                // every angle is lower.
                while (spot < selfArmDistancesByAngle.Count && selfArmDistancesByAngle[spot].angle < orientationAngle)
                {
                    spot++;
                }

                // Pitches outside the table clamp to the first or last entry's distance.
                if (spot == 0)
                {
                    distance = selfArmDistancesByAngle[0].distance;
                }
                else if (spot == selfArmDistancesByAngle.Count)
                {
                    distance = selfArmDistancesByAngle[selfArmDistancesByAngle.Count - 1].distance;
                }
                else
                {
                    // Here the entry at spot−1 is below the pitch and the entry at spot is not, so
                    // the denominator is positive. For example, with (−30°, 0.5) and (30°, 0.7)
                    // and a pitch of 0, between = 30/60 = 0.5 and the distance is 0.6.
                    float between = (orientationAngle - selfArmDistancesByAngle[spot - 1].angle) /
                                                        (selfArmDistancesByAngle[spot].angle -
                                                        selfArmDistancesByAngle[spot - 1].angle);

                    distance = Mathf.Lerp(selfArmDistancesByAngle[spot - 1].distance, selfArmDistancesByAngle[spot].distance, between);
                }

                // Rotating (0, −distance, 0) by the device orientation gives the offset along the
                // device's own down axis.
                Vector3 positionDelta = deviceOrientation * (-1 * distance * new Vector3(0, 1, 0));
                return devicePosition + positionDelta;
            }
            else if (HasSelfArmDistance)
            {
                Vector3 positionDelta = deviceOrientation * (-1 * selfArmDistance * new Vector3(0, 1, 0));
                return devicePosition + positionDelta;
            }

            return devicePosition;
        }

        #endregion
    }
}
