/*
 * Joins the local user to a positional and a global Vivox voice channel once the multiplayer
 * connection comes up, and keeps feeding the positional channel with the camera's pose. The
 * ConnectionManager event sets the static doConnect flag. Update consumes it, Connect builds the
 * client and logs in, the login callback joins the positional channel, the first Connected channel
 * event joins the global one, and the second one sets InChannel and applies the saved audio state.
 * Every failure path charges the shared connectionAttempts and calls Reconnect, which tears down
 * through Disconnect and raises doConnect again. Self-muting, per-player blocking and
 * server-driven audio states all work by switching IsTransmittingSession or participant LocalMute
 * on the two sessions.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

using VivoxUnity;
using IxvoVo.Multiplayer;

namespace IxvoVo
{
    /// <summary>
    /// Class to provide speaker/listener proximity chat audio support for virtual worlds.
    /// </summary>
    public class VivoxVoiceManager : MonoBehaviour
    {
        /// <summary>
        /// Set from event handlers and async callbacks but read only in Update, so the actual
        /// Connect always runs in the frame loop. Update clears it before connecting, which makes
        /// each request one-shot.
        /// </summary>
        public static bool doConnect = false;
        /// <summary>
        /// PlayerPrefs key under which the audio state's enum name is stored. It is read when both
        /// channels are joined and written by ToggleBlockPlayer and UpdateAudioState.
        /// </summary>
        public static readonly string PLAYER_PREFS_AUDIO_STATE = "audioState";

        private static readonly Uri ServerURI = new Uri("https://vdx5.www.vivox.com/api2");
        private static readonly string TokenIssuer = "YOUR_VIVOX_ISSUER";
        private static readonly string Domain = "vdx5.vivox.com";
        private static readonly string TokenKey = "YOUR_VIVOX_TOKEN_KEY"; // used to generate authentication tokens
        /// <summary>
        /// Lifetime of both the login token and the channel connect tokens generated from TokenKey:
        /// 300 seconds.
        /// </summary>
        private static readonly TimeSpan TokenExpiration = TimeSpan.FromSeconds(300); // vivox access token timeout
        /// <summary>
        /// Shared retry budget across every failure path below; with 3, at most two reconnects
        /// happen before giving up. Only a new connection and joining both channels reset it to
        /// zero.
        /// </summary>
        private static readonly int MAX_CONNECTION_ATTEMPTS = 3;

        /// <summary>
        /// The shown code moves through Uninitialized, then Connecting in Connect, LoggedIn after
        /// login, and InChannel after both channels connect. Disconnect returns it to
        /// Uninitialized.
        /// </summary>
        public enum VivoxState
        {
            Uninitialized, Connecting, Connected, LoggedIn, InChannel
        }

        /// <summary>
        /// Assigned in Awake, so it is set before any Start runs. Connect also uses it as its lock
        /// object.
        /// </summary>
        public static VivoxVoiceManager Instance;

        /// <summary>
        /// Gates Connect, Reconnect, Disconnect and position updates; only InChannel lets positions
        /// be sent.
        /// </summary>
        private VivoxState currentState;

        private const int VixoxMessageBufferLength = 256;
        private StringBuilder vivoxMessageBuffer = new StringBuilder(VixoxMessageBufferLength);

        /// <summary>
        /// Created in Start from this object's own transform. Update3DPosition sends a position
        /// only when ShouldUpdate returns true for the current speaker and listener.
        /// </summary>
        private CachedTransformPair cachedPosition;
        /// <summary>
        /// Time.time after which the next position may be sent. Update pushes it 0.3 s ahead after
        /// each send, and Disconnect zeroes it so the first update after rejoining is not delayed.
        /// </summary>
        private float nextPosUpdateTime;

        /// <summary>
        /// Counts Connected events from channel sessions since the last login: 1 triggers joining
        /// the global channel and 2 marks the user InChannel. Reset to 0 in the login callback.
        /// </summary>
        private int channelsJoined;

        /// <summary>
        /// Shortened device id of this client, set by GetUsername only when the id is longer than
        /// 12 characters.
        /// </summary>
        private string self;

        private int connectionAttempts;

        /// <summary>
        /// Device ids whose audio this user has blocked locally. ToggleBlockPlayer toggles entries,
        /// and IsBlocked and MuteOrUnmutePositionalPlayer read them. Disconnect leaves the set
        /// intact.
        /// </summary>
        private HashSet<string> blockedPlayers = new HashSet<string>();

#region Vivox implementation methods
        private Client mClient;
        private ILoginSession mLoginSession;
        /// <summary>
        /// The positional session carries normal speech. The global one is joined with transmit off
        /// and only transmits in the VOICEOFGOD state.
        /// </summary>
        private IChannelSession positionalChannelSession;
        private IChannelSession globalChannelSession;
#endregion

        #region MonoBehavior
        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
            Debug.Log(name + " started. 1 of 2");

            // Starting Uninitialized is what lets the ConnectionManager handler and Update begin a
            // connection.
            currentState = VivoxState.Uninitialized;

            // Voice connection follows the multiplayer connection: reaching CONNECTED requests a
            // connect, and reaching DISCONNECTED tears the session down.
            ConnectionManager.Instance.ConnectionStateChanged += ConnectionManager_Instance_ConnectionStateChanged;

            cachedPosition = new CachedTransformPair(transform, transform);

            Debug.Log(name + " started. 2 of 2");
        }

        // Update is called once per frame
        void Update()
        {
            // Connect only starts from Uninitialized; any other state means a session already
            // exists or is being built.
            if (currentState == VivoxState.Uninitialized)
            {
                if (doConnect)
                {
                    doConnect = false;
                    // check if were coming from a reconnect call, wereas name is different
                    if( !Settings.SessionName.Equals("default") )
                    {
                        // The flag was already cleared above, so a request made while SessionName
                        // is still default is dropped rather than retried on a later frame.
                        Connect();
                        Debug.Log("Returned from Vivox Connect");
                    }
                }
            }

            try
            {
                // Pumps pending Vivox SDK work each frame, so the async login, channel and
                // property callbacks run on the main thread.
                VivoxUnity.Client.RunOnce();

            }
            catch(Exception e)
            {
                Debug.Log("Received error while processing Vivox commands: " + e.Message);

                // Each exception here spends one unit of the shared retry budget. Once the budget
                // is spent, the error is only logged.
                connectionAttempts++;
                if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                {
                    Debug.Log("Retrying Vivox connection...");

                    Reconnect();
                }

                // Returning skips the position update for any frame whose SDK processing failed.
                return;
            }

            // Throttles position updates to at most one per 0.3 seconds, and sends them only while
            // both channels are joined.
            if (currentState == VivoxState.InChannel && Time.time > nextPosUpdateTime)
            {
                GameObject cameraObject = ClientChooser.getMainCamera();

                if (cameraObject != null)
                {
                    // The main camera is passed as both listener and speaker.
                    Update3DPosition(cameraObject.transform, cameraObject.transform);
                }
                nextPosUpdateTime = Time.time + .3f;
            }
        }
        #endregion

        #region connection management

        /// <summary>
        /// Reacts only to real transitions: entering CONNECTED from another state while Vivox is
        /// idle, or entering DISCONNECTED from another state. Repeated events for the same state
        /// are ignored.
        /// </summary>
        void ConnectionManager_Instance_ConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source)
        {
            if (newState == ConnectionState.CONNECTED && newState != oldState && currentState == VivoxState.Uninitialized)
            {
                if (Settings.skipVivox)
                {
                    // With Vivox disabled by settings, audio setup is reported complete at once,
                    // so the connection flow does not wait for it.
                    ConnectionManager.Instance.AudioConnectionComplete();
                }
                else
                {
                    // A fresh multiplayer connection restores the full retry budget. The connect
                    // itself is deferred to Update through doConnect.
                    connectionAttempts = 0;
                    doConnect = true;
                }
            }
            else if (newState == ConnectionState.DISCONNECTED && oldState != ConnectionState.DISCONNECTED)
            {
                Disconnect();
            }
        }

        //When the game closes, we should shut off any Vivox-related activities and gracefully log out
        public void OnApplicationQuit()
        {
            Disconnect();
        }

        /// <summary>
        /// Does nothing when already Uninitialized. Otherwise it tears the session down and asks
        /// Update to connect again on a later frame, which happens only if SessionName is not
        /// default.
        /// </summary>
        public void Reconnect()
        {
            // check the vivox state here... if we are in un-initialized state
            // the vivox subsystem does not need reconnecting/rebooting.
            if (currentState != VivoxState.Uninitialized)
            {
                Disconnect();

                doConnect = true; 
            }
        }

        /// <summary>
        /// Entry point of the login chain, called only from Update. GetUsername records self, a
        /// Client is created, and BeginBuildClient starts login; the lambda given here runs when
        /// that build result completes.
        /// </summary>
        private void Connect()
        {
            // Called here only to record the shortened id in self; the return value is discarded.
            GetUsername(SystemInfo.deviceUniqueIdentifier, true);

            Debug.Log("Starting Vivox login process. My id: " + self);

            lock (Instance)
            {
                // Setting Connecting before building stops later Update frames from calling
                // Connect again, because they connect only from Uninitialized.
                currentState = VivoxState.Connecting;

                // BeginBuildClient works on this instance through mClient, so it must exist before
                // that call.
                mClient = new Client();

                BeginBuildClient( (ar) =>
                {
                    try
                    {
                        // Any exception raised while reading the build result lands in the catch
                        // below and is charged to the retry budget.
                        mClient = EndBuildClient(ar);
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Received error while building client: " + e.Message);

                        connectionAttempts++;
                        if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                        {
                            Debug.Log("Retrying Vivox connection...");

                            Reconnect();
                        }
                        else
                        {
                            // Once the budget is spent, audio setup is still reported complete, so
                            // the connection flow can continue without voice.
                            ConnectionManager.Instance.AudioConnectionComplete();
                        }

                        return;
                    }

                    Debug.Log("Done setting up Client");
                });
            }
        }
        #endregion


        #region channel management
        /// <summary>
        /// Initializes mClient, applies the configured output volume and begins login with an
        /// account built from the shortened device id. The returned result is completed only inside
        /// the login callback: with the client on success, or with the exception when the retry
        /// budget is spent.
        /// </summary>
        private IAsyncResult BeginBuildClient(AsyncCallback callback)
        {
            var result = new AsyncResult<Client>(callback);

            mClient.Initialize();

            mClient.AudioOutputDevices.VolumeAdjustment = Settings.VivoxVolume;

            // GetUsername shortens ids longer than 12 characters to their first and last six, so a
            // 40-character device id becomes a 12-character account name.
            var accountId = new AccountId(TokenIssuer, GetUsername(SystemInfo.deviceUniqueIdentifier, false), Domain);

            mLoginSession = mClient.GetLoginSession(accountId);

            // The login token is generated locally from TokenKey with the 300-second lifetime.
            mLoginSession.BeginLogin(
                ServerURI, mLoginSession.GetLoginToken(TokenKey, TokenExpiration),
                SubscriptionMode.Accept, null, null, null, ar =>
                {
                    try
                    {
                        // EndLogin raises any login failure, which is then counted against the
                        // shared retry budget below.
                        mLoginSession.EndLogin(ar);
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Received error while logging in: " + e.Message);

                        connectionAttempts++;
                        if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                        {
                            Debug.Log("Retrying Vivox connection...");

                            Reconnect();
                        }
                        else
                        {
                            // On final failure the client is shut down before the result is
                            // completed with the exception.
                            mClient.Uninitialize();
                            result.SetComplete(e);

                            ConnectionManager.Instance.AudioConnectionComplete();
                        }

                        return;
                    }

                    // From here the chain continues through channel events: joining the positional
                    // channel leads, via SourceOnChannelPropertyChanged, to the global channel and
                    // then to InChannel.
                    currentState = VivoxState.LoggedIn;
                    Debug.Log("Successfully logged in to Vivox");

                    // Hooks up login-state logging; Disconnect unhooks it.
                    BindHandlers(true);

                    // Reset before the first join so the Connected count in
                    // SourceOnChannelPropertyChanged starts fresh for this login.
                    channelsJoined = 0;
                    // Channel names join the session name, the experience code and a suffix, so
                    // users with the same session and code share a channel. Example: session Demo
                    // with code 42 gives Demo42positional.
                    CreatePositionalChannel(Settings.SessionName + Settings.ExperienceCode + "positional", ref positionalChannelSession);
                    ConnectToChannel(positionalChannelSession);
                    result.SetComplete(mClient);
                });

            return result;
        }

        public Client EndBuildClient(IAsyncResult result)
        {
            return ((AsyncResult<Client>)result).Result;
        }

        /// <summary>
        /// Builds a positional channel id whose 3D properties come from Settings (audible distance,
        /// conversational distance and fade intensity) with inverse-by-distance fading.
        /// </summary>
        private void CreatePositionalChannel(string channelName, ref IChannelSession channelSession)
        {
            Debug.Log("Creating positional Vivox channel " + channelName + " with audible: " + Settings.VivoxAudibleDistance + " conversational: " + Settings.VivoxConversationalDistance + " fade: " + Settings.VivoxFadeIntensity);

            var channelId = new ChannelId(TokenIssuer, GetChannelName(channelName), Domain,
                ChannelType.Positional,
                new Channel3DProperties(Settings.VivoxAudibleDistance, Settings.VivoxConversationalDistance, Settings.VivoxFadeIntensity, AudioFadeModel.InverseByDistance));

            // Assigning through ref fills the caller's field (positionalChannelSession or
            // globalChannelSession), which ConnectToChannel and later code read.
            channelSession = mLoginSession.GetChannelSession(channelId);
        }

        /// <summary>
        /// The channel id carries no 3D properties, unlike the positional one.
        /// </summary>
        private void CreateGlobalChannel(string channelName, ref IChannelSession channelSession)
        {
            Debug.Log("Creating global Vivox channel " + channelName);

            var channelId = new ChannelId(TokenIssuer, GetChannelName(channelName), Domain);

            channelSession = mLoginSession.GetChannelSession(channelId);
        }

        /// <summary>
        /// Subscribes the session's property and participant events before starting to connect, so
        /// the Connected event that drives the join chain is caught. It then connects with
        /// transmission on, except for the global channel, which joins muted.
        /// </summary>
        private void ConnectToChannel(IChannelSession channelSession)
        {
            string channelName = channelSession.Channel.Name;

            Debug.Log("Attempting to connect to Vivox channel " + channelName);

            // Both channels share this handler, which counts Connected events from either session.
            channelSession.PropertyChanged += SourceOnChannelPropertyChanged;
            channelSession.Participants.AfterKeyAdded += OnParticipantAdded;
            channelSession.Participants.BeforeKeyRemoved += OnParticipantRemoved;
            channelSession.Participants.AfterValueUpdated += OnParticipantValueChanged;

            AudioStateType audioState = (AudioStateType)Enum.Parse(typeof(AudioStateType), PlayerPrefs.GetString(PLAYER_PREFS_AUDIO_STATE, AudioStateType.NORMAL.ToString()));
            TransmitPolicy policy = TransmitPolicy.Yes;
            // Reference comparison: CreateGlobalChannel assigns the global field just before this
            // call, so only the global session matches.
            if (channelSession == globalChannelSession)
            {
                policy = TransmitPolicy.No;
                Debug.Log("Joining the global channel MUTED, not transmitting");
            }

            // The connect token is generated locally, like the login token, with the 300-second
            // lifetime.
            channelSession.BeginConnect(true, true, policy,
                    channelSession.GetConnectToken(TokenKey, TokenExpiration),
                    ar =>
                    {
                        try
                        {
                            channelSession.EndConnect(ar);
                        }
                        catch(Exception e)
                        {
                            Debug.Log(string.Format("Received error while creating channel {0}: {1}", channelName, e.Message));

                            connectionAttempts++;
                            if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                            {
                                Debug.Log("Retrying Vivox connection...");

                                Reconnect();
                            }
                            else
                            {
                                ConnectionManager.Instance.AudioConnectionComplete();
                            }

                            return;
                        }

                        Debug.Log("Successfully created channel " + channelName);
                    });
        }

        /// <summary>
        /// Acts only when a session exists. Unhooking handlers, dropping both channel references
        /// and uninitializing the client return the manager to the state from which Update can
        /// connect again.
        /// </summary>
        private void Disconnect()
        {
            if (currentState != VivoxState.Uninitialized)
            {
                BindHandlers(false);

                positionalChannelSession = null;
                globalChannelSession = null;

                nextPosUpdateTime = 0;

                mClient.Uninitialize();

                currentState = VivoxState.Uninitialized;
            }
        }
        #endregion

        #region helper methods
        /// <summary>
        /// Returns the identifier unchanged when it has 12 characters or fewer; longer ones keep
        /// their first and last six characters. For example, abcdefghijklmnop (16 characters)
        /// becomes abcdefklmnop. Only the shortened form is stored in self, and only when setSelf
        /// is true.
        /// </summary>
        public string GetUsername(string identifier, bool setSelf = false)
        {
            if (identifier.Length > 12)
            {
                identifier = identifier.Substring(0, 6) + identifier.Substring(identifier.Length - 6);
                if (setSelf)
                {
                    self = identifier;
                }
            }

            return identifier;
        }

        /// <summary>
        /// Recovers a player identifier from a Vivox account name. A name without dots is returned
        /// as it is, and a dotted name with 4 or 6 parts yields its third part, so a.b.c.d gives c.
        /// A null name or any other part count is logged and returns null.
        /// </summary>
        private string ExtractIdentifierFromUsername(string username)
        {
            if (username != null)
            {
                if(username.IndexOf('.') == -1)
                {
                    return username;
                }

                string[] components = username.Split('.');
                if(components.Length == 4 || components.Length == 6)
                {
                    return components[2];
                }
            }

            Debug.Log("Badly formatted username in ExtractIdentifierFromUsername(): " + username);

            return null;
        }

        private string GetChannelName(string name)
        {
            // vivox channel id
            return name;
        }

        /// <summary>
        /// Has two roles. For the local player it toggles between NORMAL and MUTED, switches
        /// transmission on the positional channel, sends a presence update and saves the state. For
        /// anyone else it toggles the device id in blockedPlayers and reapplies the local mute.
        /// </summary>
        public void ToggleBlockPlayer(Player player)
        {
            // toggler for my mute audio input button
            if (player.playerDescription.uniqueId == MultiplayerManager.Instance.getUniqueSelfId())
            {
                // Any other state, such as VOICEOFGOD, matches neither branch, yet it is still
                // saved to PlayerPrefs below.
                if (player.playerDescription.audioState == AudioStateType.NORMAL)
                {
                    Debug.Log("Attempting to mute myself");
                    player.playerDescription.audioState = AudioStateType.MUTED;

                    try
                    {
                        // In my world, only the positional active speaker matters
                        positionalChannelSession.IsTransmittingSession = false;
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Caught exception while trying to mute myself: " + e.Message);

                        connectionAttempts++;
                        if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                        {
                            Debug.Log("Retrying Vivox connection...");

                            Reconnect();
                        }
                    }

                    MultiplayerManager.Instance.SendIcePresenceUpdate();
                }
                else if (player.playerDescription.audioState == AudioStateType.MUTED)
                {
                    Debug.Log("Attempting to unmute myself");
                    player.playerDescription.audioState = AudioStateType.NORMAL;

                    try
                    {
                        // In my world, only the positional active speaker matters
                        positionalChannelSession.IsTransmittingSession = true;
                    }
                    catch(Exception e)
                    {
                        Debug.Log("Caught exception while trying to unmute myself: " + e.Message);

                        connectionAttempts++;
                        if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                        {
                            Debug.Log("Retrying Vivox connection...");

                            Reconnect();
                        }
                    }

                    MultiplayerManager.Instance.SendIcePresenceUpdate();
                }

                // Saved so that UpdateAudioState reapplies it after the next completed join of
                // both channels.
                PlayerPrefs.SetString(PLAYER_PREFS_AUDIO_STATE, player.playerDescription.audioState.ToString());
                PlayerPrefs.Save();

                return;
            }

            // This piece of code provides a local mute function so that users can block
            // audio from new joiners that may be too loud for pre-existing nodes.
            var deviceId = player.playerDescription.deviceUniqueId;
            // Keyed by the full device id, while MuteOrUnmutePositionalPlayer matches participants
            // by the shortened or the full form.
            if (blockedPlayers.Contains(deviceId))
            {
                Debug.Log("Unblocking audio from player " + player.playerDescription.identifier + ", id  " + deviceId);
                blockedPlayers.Remove(deviceId);
            }
            else
            {
                Debug.Log("Blocking audio from player " + player.playerDescription.identifier + ", id  " + deviceId);
                blockedPlayers.Add(deviceId);
            }

            // Reapplies the mute using the updated set. The tracking-area rule there can keep a
            // player muted even after they are unblocked.
            MuteOrUnmutePositionalPlayer(player);
        }


        /// <summary>
        /// For the local player, blocked means self-muted; for others, it means membership in
        /// blockedPlayers.
        /// </summary>
        public bool IsBlocked(Player player)
        {
            // determine if player is actually ME
            if (player.playerDescription.uniqueId == MultiplayerManager.Instance.getUniqueSelfId())
            {
                return player.playerDescription.audioState == AudioStateType.MUTED;
            }

            return blockedPlayers.Contains(player.playerDescription.deviceUniqueId);
        }


        /// <summary>
        /// Mutes a remote player locally when they share this user's tracking area or are blocked,
        /// and unmutes them otherwise; the tracking-area rule applies whether or not they are
        /// blocked.
        /// </summary>
        public void MuteOrUnmutePositionalPlayer(Player player)
        {
            // by default, do not mute
            bool shouldMute = false;
            string devUniqueId;

            // check to see if player is in my tracking area
            if (Settings.areTrackingAreasTheSame(Settings.getTrackingAreaName(), player.playerDescription.trackedAreaName))
            {
                Debug.Log("Muting player in my tracking area, id " + player.playerDescription.deviceUniqueId + " my location: " + Settings.getTrackingAreaName() + " their location: " + player.playerDescription.trackedAreaName);
                shouldMute = true;
            }
            // not in the same tracking area, mute only if blocked
            else if (blockedPlayers.Contains(player.playerDescription.deviceUniqueId))
            {
                Debug.Log("Going to mute player id " + player.playerDescription.deviceUniqueId);
                shouldMute = true;
            }

            devUniqueId = player.playerDescription.deviceUniqueId;
            // Nothing is applied while there is no positional session. For joining participants,
            // OnParticipantAdded later calls MultiplayerManager.updateMuteStatusOfVivoxPlayer.
            if(positionalChannelSession != null)
            {
                // Participants may be named by the shortened id or by the raw device id, so both
                // forms are compared. An id of 12 characters or fewer gives the same string twice.
                string UserUniqueId = GetUsername(devUniqueId);
                foreach(var participant in positionalChannelSession.Participants)
                {
                    if(participant.Account.Name.Equals(UserUniqueId) || participant.Account.Name.Equals(devUniqueId))
                    {
                        try
                        {
                            Debug.Log("participant.LocalMute => " + (shouldMute ? "Muting " + player.playerDescription.identifier : "Unmuting " + player.playerDescription.identifier));

                            participant.LocalMute = shouldMute;
                            // Stops at the first matching participant.
                            return;
                        }
                        catch(Exception e)
                        {
                            Debug.Log("Caught exception while trying to set LocalMute: " + e.Message);

                            connectionAttempts++;
                            if(connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                            {
                                Debug.Log("Retrying Vivox connection...");

                                Reconnect();
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Converts the listener's pose into the local space of the scene origin object, so the
        /// position is relative to that origin rather than to this client's world space. It sends
        /// that one point as both speaker and listener position.
        /// </summary>
        private void Update3DPosition(Transform listener, Transform speaker)
        {
            if (currentState == VivoxState.InChannel && cachedPosition.ShouldUpdate(speaker, listener))
            {
                GameObject originGameObject = ICEscapesManager.Instance.getIceScapesOriginObject();

                Vector3 worldListenerPosition = originGameObject.transform.InverseTransformPoint(listener.position);
                Vector3 worldSpeakerForward = originGameObject.transform.InverseTransformDirection(listener.forward);
                Vector3 worldSpeakerUp = originGameObject.transform.InverseTransformDirection(listener.up);
                try
                {
                    if(positionalChannelSession != null)
                    {
                        positionalChannelSession.Set3DPosition(worldListenerPosition,
                                            worldListenerPosition,
                                            worldSpeakerForward,
                                            worldSpeakerUp);
                    }
                }
                catch (Exception error)
                {
                    Debug.Log("Caught Exception in Set3DPosition. VivoxState is" + currentState + ". Exception message: " + error.Message);
                    connectionAttempts++;
                    if (connectionAttempts < MAX_CONNECTION_ATTEMPTS)
                    {
                        Debug.Log("Retrying Vivox connection...");

                        Reconnect();
                    }
                }
            }
        }

        /// <summary>
        /// Also called after each completed join of both channels to reapply the saved state. A
        /// null session is skipped. The state is saved only when no InvalidOperationException
        /// occurs, and other exception types are not caught here.
        /// </summary>
        public void UpdateAudioState(AudioStateType newState)
        {
            Debug.Log("I am being set to " + newState + " by the server");

            try
            {
                switch (newState)
                {
                    // If we aren't muted, then transmit on the positional channel only.
                    case AudioStateType.NORMAL:
                        if(globalChannelSession != null)
                        {
                            globalChannelSession.IsTransmittingSession = false;
                        }

                        if(positionalChannelSession != null)
                        {
                            positionalChannelSession.IsTransmittingSession = true;
                        }

                        break;

                    // If we are muted, both the positional and the global channel are off
                    case AudioStateType.MUTED:
                        if(globalChannelSession != null)
                        {
                            globalChannelSession.IsTransmittingSession = false;
                        }

                        if(positionalChannelSession != null)
                        {
                            positionalChannelSession.IsTransmittingSession = false;
                        }

                        break;

                    // If we are voice of god, the global channel (which can be heard everywhere) transmits, just like audio broadcast on radio 
                    case AudioStateType.VOICEOFGOD:
                        if(globalChannelSession != null)
                        {
                            globalChannelSession.IsTransmittingSession = true;
                        }

                        if(positionalChannelSession != null)
                        {
                            positionalChannelSession.IsTransmittingSession = false;
                        }

                        break;
                    default: break;
                }

                PlayerPrefs.SetString(PLAYER_PREFS_AUDIO_STATE, newState.ToString());
                PlayerPrefs.Save();

            }
            catch (InvalidOperationException e)
            {
                Debug.Log("Caught an exception while trying to mute or unmute myself: " + e.Message);
            }
        }
        #endregion

        #region event handling

        /// <summary>
        /// Adds or removes the login-state logger on the current mLoginSession. Disconnect unbinds
        /// before uninitializing the client.
        /// </summary>
        private void BindHandlers(bool doBind)
        {
            if (doBind)
            {
                mLoginSession.PropertyChanged += onLoginSessionPropertyChanged;
            }
            else
            {
                mLoginSession.PropertyChanged -= onLoginSessionPropertyChanged;
            }
        }

        /// <summary>
        /// Only logs login state changes; it neither alters currentState nor triggers reconnects.
        /// </summary>
        private void onLoginSessionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if ("State" == e.PropertyName)
            {
                switch ((sender as ILoginSession).State)
                {

                    case LoginState.LoggingIn:
                        Debug.Log("Restoring Vivox connection...");
                        break;

                    case LoginState.LoggedIn:
                        Debug.Log("Vivox connection restored");
                        break;

                    case LoginState.LoggedOut:
                        Debug.Log("Disconnected from Vivox");
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Drives the second half of the join chain. Only AudioState changes matter, and every
        /// Connected event from either channel increments channelsJoined.
        /// </summary>
        private void SourceOnChannelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs propertyChangedEventArgs)
        {
            IChannelSession s = (IChannelSession)sender;

            if (String.CompareOrdinal("AudioState", propertyChangedEventArgs.PropertyName) == 0)
            {
                VivoxUnity.ConnectionState audioState = s.AudioState;
                switch (audioState)
                {
                    case VivoxUnity.ConnectionState.Connecting:
                        Debug.Log("Vivox connecting to channel " + s.Key.Name);
                        break;

                    case VivoxUnity.ConnectionState.Connected:
                        Debug.Log("Vivox connected to channel " + s.Key.Name);
                        // The global channel is only created in this handler, so the positional
                        // channel always connects first and a count of 1 means it is up.
                        channelsJoined++;
                        if(channelsJoined == 1)
                        {
                            CreateGlobalChannel(Settings.SessionName + Settings.ExperienceCode + "global", ref globalChannelSession);
                            ConnectToChannel(globalChannelSession);
                            break;
                        }
                        else if(channelsJoined == 2)
                        {
                            // AudioConnectionComplete is reported only on the first transition
                            // into InChannel. Connected events beyond two fall to the else branch
                            // and do nothing.
                            if (currentState != VivoxState.InChannel)
                            {
                                ConnectionManager.Instance.AudioConnectionComplete();
                            }

                            currentState = VivoxState.InChannel;
                            // Full success restores the retry budget.
                            connectionAttempts = 0;

                            // Upon connect/reconnect set PrefState
                            AudioStateType prefState = (AudioStateType)Enum.Parse(typeof(AudioStateType), PlayerPrefs.GetString(PLAYER_PREFS_AUDIO_STATE, AudioStateType.NORMAL.ToString()));
                            // Needed because ConnectToChannel joins the positional channel
                            // transmitting and the global one muted, whatever the saved
                            // preference.
                            UpdateAudioState(prefState);
                            break;
                        }
                        else
                        {
                            break;
                        }
                        
                    case VivoxUnity.ConnectionState.Disconnecting:
                        Debug.Log("Vivox disconnecting from channel " + s.Key.Name);
                        break;

                    case VivoxUnity.ConnectionState.Disconnected:
                        Debug.Log("Vivox disconnected from channel " + s.Key.Name);
                        break;

                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Runs for joins in both channels, because both sessions subscribe. The local user's own
        /// join is ignored, and other participants are passed by identifier to MultiplayerManager
        /// to update their mute status.
        /// </summary>
        private void OnParticipantAdded(object sender, KeyEventArg<string> e)
        {
            var source = (VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender;
            IParticipant participant = source[e.Key];
            string userId = participant.Account.Name;
            ChannelId channelId = participant.ParentChannelSession.Key;
            Debug.Log(userId + " joined " + channelId);

            if (!participant.IsSelf)
            {
                MultiplayerManager.Instance.updateMuteStatusOfVivoxPlayer(ExtractIdentifierFromUsername(userId));
            }
        }


        /// <summary>
        /// Subscribed to BeforeKeyRemoved, so the participant can still be looked up by key here;
        /// it is only logged.
        /// </summary>
        private void OnParticipantRemoved(object sender, KeyEventArg<string> e)
        {
            var source = (VivoxUnity.IReadOnlyDictionary<string, IParticipant>)sender;
            IParticipant participant = source[e.Key];
            string userId = participant.Account.Name;
            ChannelId channelId = participant.ParentChannelSession.Key;
            Debug.Log(userId + " left " + channelId);
        }

        private void OnParticipantValueChanged(object sender, ValueEventArg<string, IParticipant> e)
        {
            IParticipant participant = e.Value;
            string userId = participant.Account.Name;
            ChannelId channelId = participant.ParentChannelSession.Key;
            string valueUpdated = e.PropertyName;
        }
#endregion
    }
}
