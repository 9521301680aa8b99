using System;
using System.Collections.Generic;
using System.Threading;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using IxvoVo.Discovery;
using IxvoVo.Messaging;
using IxvoVo.Multiplayer;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using ZENBEVIO.UI;

namespace IxvoVo
{
    /// <summary>
    /// Owns the connection to the design application: connects it, hands out the command invokers
    /// and moves State through CONNECTING, CONNECTED and DISCONNECTED. Message-service threads call
    /// in here, so every state change runs on the main thread from Update.
    /// </summary>
    public class ConnectionManager : MonoBehaviour, IxvoVoHubCaller
    {
        public static ConnectionManager Instance { get; private set; }

        public static string serviceName;
        public static string IceIPAddress = "127.0.0.1";
        public static int IcePort;
        public static int IceFallbackPort;
        public static string IceFlurryIPAddress;
        public static int IceFlurryPort;
        /// <summary>
        /// Set to connect to IceIPAddress:IcePort on the next Update.
        /// </summary>
        public static bool doConnect = false;

        public class ExperienceWrapper
        {
            public Experience experience;
        }

        public event ConnectionStateChange ConnectionStateChanged;
        public ConnectionState State { get; private set; }
        public IxvoVoRemoteConnection connection { get; private set; }
        public TransportType transportType { get { return successfulConnectionDetail != null && "web_socket".Equals(successfulConnectionDetail.transportType) ? TransportType.WEB_SOCKET : TransportType.SOCKET; } }
        public ConnectionDetail successfulConnectionDetail;
        public List<ExperienceWrapper> experienceConnections = new List<ExperienceWrapper>();
        public bool experienceButtonClicked = false;
        public bool waitingToVerifyPin = false;
        public float dataRequestedTime = 0f;

        private readonly Dictionary<Type, AbstractCommandInvoker> commands = new Dictionary<Type, AbstractCommandInvoker>();
        private readonly Queue<Action> mainThreadActions = new Queue<Action>();
        private Experience currentExperience;
        // The code of the experience last joined from the list or the code screen: Skip does not join it again.
        private int joinedCode;
        private bool lockHeld = false;
        private int connectAttempt = 0;
        [ThreadStatic] private static bool closingHere;

        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            if (doConnect)
            {
                doConnect = false;
                connectWithHost();
            }

            List<Action> actions;
            lock (mainThreadActions)
            {
                actions = new List<Action>(mainThreadActions);
                mainThreadActions.Clear();
            }
            foreach (Action action in actions)
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogError(e.ToString());
                }
            }
        }

        void OnApplicationQuit()
        {
            stopListeningForMulticast();
            connectionClose(ConnectionStateChangeSource.USER);
        }

        private void onMainThread(Action action)
        {
            lock (mainThreadActions)
            {
                mainThreadActions.Enqueue(action);
            }
        }

        private void setState(ConnectionState newState, ConnectionStateChangeSource source)
        {
            ConnectionState oldState = State;
            if (oldState == newState)
            {
                return;
            }
            State = newState;
            Debug.Log("Connection state " + oldState + " -> " + newState + " (" + source + ")");
            if (ConnectionStateChanged != null)
            {
                ConnectionStateChanged(oldState, newState, source);
            }
        }

        public void registerCommand(AbstractCommandInvoker command)
        {
            lock (commands)
            {
                commands[command.GetType()] = command;
            }
        }

        public AbstractCommandInvoker getCommand(Type type)
        {
            lock (commands)
            {
                AbstractCommandInvoker command;
                commands.TryGetValue(type, out command);
                return command;
            }
        }

        public void resetCommands()
        {
            lock (commands)
            {
                commands.Clear();
            }
        }

        // Connecting
        // ==========

        public void ConnectToIce(string ipAddress)
        {
            IceIPAddress = ipAddress;
            currentExperience = null;
            connectTo(new List<ConnectionDetail> { socketDetail(ipAddress) });
        }

        private static ConnectionDetail socketDetail(string address)
        {
            ConnectionDetail detail = new ConnectionDetail();
            detail.transportType = "socket";
            detail.clientHost = address;
            detail.clientPort = IcePort;
            detail.clientServiceName = serviceName;
            detail.iceFlurryHost = address;
            detail.iceFlurryPort = IceFlurryPort;
            return detail;
        }

        public void ConnectToRelayServer(string ipAddress)
        {
            ConnectToIce(ipAddress);
        }

        public void connectWithHost()
        {
            ConnectToIce(IceIPAddress);
        }

        public void ExperienceConnectionButtonClicked(Experience experience)
        {
            // DiscoveryUI clears the flag when it hides, so a second click on the list is ignored.
            if (experienceButtonClicked)
            {
                return;
            }
            experienceButtonClicked = true;
            currentExperience = experience;
            Settings.ExperienceCode = joinedCode = experience.experienceCode;
            connectTo(experience.connectionDetails);
            ApplicationUIState.setUIState(UIState.Running);
        }

        public void JoinFirstPublicExperience()
        {
            Experience experience = getFirstPublicExperience();
            if (experience != null)
            {
                ExperienceConnectionButtonClicked(experience);
            }
        }

        public string GetFirstPublicExperienceName()
        {
            Experience experience = getFirstPublicExperience();
            return experience != null ? experience.description : null;
        }

        private Experience getFirstPublicExperience()
        {
            foreach (ExperienceWrapper wrapper in experienceConnections)
            {
                if (!wrapper.experience.privateExperience)
                {
                    return wrapper.experience;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries each detail in turn on a background thread (each attempt may wait up to the
        /// connection's 3 s timeout) and continues on the main thread with the first that connects.
        /// </summary>
        private void connectTo(List<ConnectionDetail> details)
        {
            stopListeningForMulticast();
            // A code looked up at the hub is already CONNECTING with nothing open: it goes on without a DISCONNECTED between.
            if (connection != null || State != ConnectionState.CONNECTING)
            {
                connectionClose(ConnectionStateChangeSource.USER);
            }
            setState(ConnectionState.CONNECTING, ConnectionStateChangeSource.UNDEFINED);
            int attempt = ++connectAttempt;
            Thread thread = new Thread(() =>
            {
                foreach (ConnectionDetail detail in details != null ? details : new List<ConnectionDetail>())
                {
                    try
                    {
                        IxvoVoRemoteConnection newConnection = new IxvoVoRemoteConnection(detail.transportType,
                            detail.clientHost, detail.clientPort, detail.clientContextPath, detail.clientServiceName);
                        newConnection.connect();
                        onMainThread(() => connected(attempt, newConnection, detail));
                        return;
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Could not connect to " + detail.transportType + ":" + detail.clientHost + ":" + detail.clientPort + " " + e.Message);
                    }
                }
                onMainThread(() =>
                {
                    if (attempt == connectAttempt && State == ConnectionState.CONNECTING)
                    {
                        setState(ConnectionState.DISCONNECTED, ConnectionStateChangeSource.CONNECTION_FAILED);
                        showDisconnectedDialog(null, "Could not connect.");
                    }
                });
            });
            thread.Name = "IxvoVo connect";
            thread.IsBackground = true;
            thread.Start();
        }

        private void connected(int attempt, IxvoVoRemoteConnection newConnection, ConnectionDetail detail)
        {
            // The user closed or started another connection while this one was being made.
            if (attempt != connectAttempt || State != ConnectionState.CONNECTING)
            {
                closeQuietly(newConnection);
                return;
            }
            connection = newConnection;
            successfulConnectionDetail = detail;
            IceFlurryIPAddress = detail.iceFlurryHost != null ? detail.iceFlurryHost : detail.clientHost;
            if (detail.iceFlurryPort != 0)
            {
                IceFlurryPort = detail.iceFlurryPort;
            }

            var service = connection.messageService;
            registerCommand(new VerifyPINCommandInvoker(service));
            registerCommand(new AcquirePlayerLockCommandInvoker(service));
            registerCommand(new ReleasePlayerLockCommandInvoker(service));
            registerCommand(new RequestDataCommandInvoker(service));
            registerCommand(new ReportAbuseCommandInvoker(service));
            registerCommand(new ExecuteMenuCommandInvoker(service));
            registerCommand(new GenericCommandInvoker(service));
            registerCommand(new CreateBookmarkCommandInvoker(service));
            registerCommand(new RequestTransitionToCommandInvoker(service));
            registerCommand(new ShowCameraPositionCommandInvoker(service));
            registerCommand(new SendScreenshotCommandInvoker(service));
            registerCommand(new VideoRecordingFinishedCommandInvoker(service));
            registerCommand(new MoveEntityCommandInvoker(service));
            registerCommand(new PlaybackChangedCommandInvoker(service));
            registerCommand(new RequestCenterRepositionLockCommandInvoker(service));
            registerCommand(new RequestManufacturingInfoCommandInvoker(service));
            registerCommand(new RequestMeshCommandInvoker(service));
            registerCommand(new RequestTextureCommandInvoker(service, false));
            registerCommand(new UpdateGenericServerDataCommandInvoker(service));
            registerCommand(new UpdateYardstickCommandInvoker(service));

            // The design application started with -direct takes this viewer without a PIN or the
            // player lock; any other host first checks the experience code (PIN_VERFD), then
            // grants the lock (PLYR_LK_ACQD).
            if (Settings.connectDirectlyToICE)
            {
                startMultiplayer();
            }
            else
            {
                ((VerifyPINCommandInvoker)getCommand(typeof(VerifyPINCommandInvoker))).verifyPIN();
            }
        }

        public void PINVerified()
        {
            onMainThread(() =>
            {
                waitingToVerifyPin = false;
                if (connection != null)
                {
                    ((AcquirePlayerLockCommandInvoker)getCommand(typeof(AcquirePlayerLockCommandInvoker))).acquireLock();
                }
            });
        }

        public void LockAcquired()
        {
            onMainThread(() =>
            {
                if (connection != null)
                {
                    lockHeld = true;
                    startMultiplayer();
                }
            });
        }

        private void startMultiplayer()
        {
            MultiplayerManager.Instance.Initialize(connection, Settings.playerType, Settings.telemetrySourceType,
                Settings.externalTelemetrySource);
            MultiplayerManager.Instance.Connect();
        }

        /// <summary>
        /// The last step of the handshake. Calibration, when it waits to connect, reveals the scene
        /// and starts the task queue itself (Calibration.processQueueAndShowScene); otherwise it is
        /// done here.
        /// </summary>
        public void MultiplayerConnectionComplete()
        {
            setState(ConnectionState.CONNECTED, ConnectionStateChangeSource.UNDEFINED);
            // A headset shows the geometry only while connected: its state may have changed before the connection completed.
            if (HMDUIManager.Instance != null && !Settings.connectDirectlyToICE)
            {
                HMDUIManager.Instance.updateActiveObjectsInView(ApplicationUIState.getState(), ApplicationUIState.getState());
            }
            if (Calibration.calibrationState != Calibration.CalibrationState.WaitingToConnect)
            {
                ConnectionHandshakeComplete();
                SceneManager.startProcessingQueue();
            }
        }

        /// <summary>
        /// Asks the host for the layout's geometry; the time of the request lets Calibration wait
        /// for the first stage. A design application started with -direct sends its scene itself.
        /// </summary>
        public void ConnectionHandshakeComplete()
        {
            if (connection != null && !Settings.connectDirectlyToICE)
            {
                dataRequestedTime = Time.time;
                ((RequestDataCommandInvoker)getCommand(typeof(RequestDataCommandInvoker)))
                    .requestData(currentExperience != null ? currentExperience.layoutId : null);
            }
        }

        /// <summary>
        /// Voice is set up last, so the player lock taken for joining is given back here.
        /// </summary>
        public void AudioConnectionComplete()
        {
            onMainThread(() =>
            {
                if (lockHeld && connection != null)
                {
                    lockHeld = false;
                    ((ReleasePlayerLockCommandInvoker)getCommand(typeof(ReleasePlayerLockCommandInvoker))).releaseLock();
                }
            });
        }

        public void ConnectionLost(ConnectionStateChangeSource source = ConnectionStateChangeSource.UNDEFINED, string title = null, string message = null)
        {
            // The service reports its own close while this side closes it (closeQuietly).
            if (closingHere)
            {
                return;
            }
            onMainThread(() =>
            {
                // A close this side asked for (connectionClose) has already cleared the connection.
                if (connection == null)
                {
                    return;
                }
                connectionClose(source);
                showDisconnectedDialog(title, message);
            });
        }

        public void connectionClose(ConnectionStateChangeSource source)
        {
            IxvoVoRemoteConnection oldConnection = connection;
            connection = null;
            waitingToVerifyPin = false;
            lockHeld = false;
            if (oldConnection != null)
            {
                closeQuietly(oldConnection);
            }
            setState(ConnectionState.DISCONNECTED, source);
        }

        private static void closeQuietly(IxvoVoRemoteConnection oldConnection)
        {
            closingHere = true;
            try
            {
                oldConnection.close();
            }
            catch (Exception)
            {
                // close() has logged it.
            }
            finally
            {
                closingHere = false;
            }
        }

        private void showDisconnectedDialog(string title, string message)
        {
            ApplicationUIState.showOKDialog(!string.IsNullOrEmpty(title) ? title : "Disconnected",
                !string.IsNullOrEmpty(message) ? message : "The connection to the host was lost.", () =>
                {
                    if (!Settings.connectDirectlyToICE)
                    {
                        ApplicationUIState.setUIState(UIState.Discovery);
                    }
                });
        }

        public void ReportAbuse(Player player)
        {
            ((ReportAbuseCommandInvoker)getCommand(typeof(ReportAbuseCommandInvoker))).reportAbuse(
                player.playerDescription.uniqueId, MultiplayerManager.Instance.getUniqueSelfId(),
                DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
        }

        // Discovery
        // =========

        /// <summary>
        /// Listens for the design application's connection request, which lists the host's addresses,
        /// and then announces this viewer on the multicast group.
        /// </summary>
        public void DoServerDiscovery()
        {
            experienceConnections.Clear();
            // Already running, it starts again, so that a new announcer and listener find the design applications again.
            stopListeningForMulticast();
            try
            {
                ConnectionRequestService listener = ConnectionRequestService.Instance = new MonoRemoteConnectionService();
                // A request taken by a listener stopped since (a restart in the same frame) is not listed.
                listener.AttemptToStartListening(description => onMainThread(() =>
                {
                    if (ConnectionRequestService.Instance == listener)
                    {
                        receivedConnectionRequest(description);
                    }
                }));

                MulticastDiscoveryService.Instance = new MonoMulticastDiscoveryService();
                IxvoVoEndpointDescription self = new IxvoVoEndpointDescription();
                self.Identifier = SystemInfo.deviceUniqueIdentifier;
                self.Addresses = new List<string> { MultiplayerManager.Instance.getLocalIP() };
                self.DescriptionText = SystemInfo.deviceName;
                MulticastDiscoveryService.Instance.SelfDescription = self;
                MulticastDiscoveryService.Instance.AttemptToStartBroadcasting();
            }
            catch (Exception e)
            {
                Debug.Log("Server discovery could not start: " + e.Message);
            }
        }

        private void receivedConnectionRequest(IxvoVoEndpointDescription description)
        {
            Debug.Log("Connection request from " + description);
            Experience experience = new Experience();
            experience.description = description.DescriptionText;
            experience.connectionDetails = new List<ConnectionDetail>();
            if (description.Addresses != null)
            {
                foreach (string address in description.Addresses)
                {
                    experience.connectionDetails.Add(socketDetail(address));
                }
            }
            if (description.isImmediateRequest)
            {
                ExperienceConnectionButtonClicked(experience);
            }
            else
            {
                experienceConnections.Add(new ExperienceWrapper { experience = experience });
                refreshExperienceConnectionsList();
            }
        }

        public void stopListeningForMulticast()
        {
            if (MulticastDiscoveryService.Instance != null)
            {
                MulticastDiscoveryService.Instance.StopBroadcasting();
                MulticastDiscoveryService.Instance = null;
            }
            if (ConnectionRequestService.Instance != null)
            {
                ConnectionRequestService.Instance.StopListening();
                ConnectionRequestService.Instance = null;
            }
        }

        /// <summary>
        /// The broker is the IxvoVoHub: its public experiences join the discovered list.
        /// </summary>
        public void DoBrokerDiscovery()
        {
            StartCoroutine(IxvoVoHub.getPublicExperiences(new PublicExperiencesCaller()));
        }

        /// <summary>
        /// The public list's own caller: its error is only logged, so that every error reaching
        /// ConnectionManager ends a code lookup.
        /// </summary>
        private class PublicExperiencesCaller : IxvoVoHubCaller
        {
            public void error(string error)
            {
                Debug.Log("IxvoVoHub: " + error);
            }

            public void result(List<Experience> experiences)
            {
                Instance.result(experiences);
            }

            public void singleResult(Experience experience)
            {
            }
        }

        public void SkipDiscoveryState()
        {
            stopListeningForMulticast();
            if (Settings.ExperienceCode != 0 && Settings.ExperienceCode != joinedCode)
            {
                setState(ConnectionState.CONNECTING, ConnectionStateChangeSource.UNDEFINED);
                StartCoroutine(IxvoVoHub.getExperience(Settings.ExperienceCode.ToString(), this));
            }
            else if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.EnterExperienceCode);
            }
            else
            {
                ApplicationUIState.setUIState(UIState.EnterExperienceCode);
            }
        }

        public void AfterQRCodeGoToNextState()
        {
            MobileUIRootActions.Instance.LayoutUIForState(State == ConnectionState.CONNECTED
                ? MobileUIRootActions.UIState.GoToSpace : MobileUIRootActions.UIState.DiscoverConnections);
        }

        public void SendInfoEmail()
        {
            Application.OpenURL("mailto:?subject=IxvoVo");
        }

        private void refreshExperienceConnectionsList()
        {
            if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.refreshExperienceConnectionsList();
            }
            else if (DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D)
            {
                DesktopUI.Instance.DiscoveryUI.refreshExperienceConnectionsList();
            }
            else if (HMDUIManager.Instance != null)
            {
                HMDUIManager.Instance.DiscoveryUI.refreshExperienceConnectionsList();
            }
        }

        // IxvoVoHubCaller
        // ===============

        public void error(string error)
        {
            Debug.Log("IxvoVoHub: " + error);
            // A code looked up here (Skip, a deep link, a headset's address that isn't an IP) ends as a failed join.
            setState(ConnectionState.DISCONNECTED, ConnectionStateChangeSource.CONNECTION_FAILED);
            ApplicationUIState.showOKDialog("Not Found", "We couldn't find your experience. Check your code and try again. If you entered the code correctly, it may have expired.", null);
        }

        public void result(List<Experience> experiences)
        {
            foreach (Experience experience in experiences)
            {
                // Discovery started twice in a frame (a refresh through ClientChooser) gets the public list twice.
                if (!experienceConnections.Exists(wrapper => wrapper.experience.id == experience.id))
                {
                    experienceConnections.Add(new ExperienceWrapper { experience = experience });
                }
            }
            refreshExperienceConnectionsList();
        }

        public void singleResult(Experience experience)
        {
            ExperienceConnectionButtonClicked(experience);
            // A code looked up here was given (properties.txt, the unattended client, a deep link): Skip joins it again.
            joinedCode = 0;
        }
    }
}
