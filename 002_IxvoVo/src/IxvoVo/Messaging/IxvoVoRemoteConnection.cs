/*
 * Connects to a named message service as a client and turns each incoming message type string into
 * a command object that the service can run. IxvoVoRemoteConnection builds the service context and
 * a transport URI from its constructor arguments. It passes the service a lifecycle listener and
 * an IxvoVoCreateListener, which acts as the factory for incoming messages. The factory looks up
 * each message type in a key-to-type table and creates a new instance per message. It records
 * every instance so that closing the connection can close them all first. Closed and crashed
 * lifecycle events are reported to ConnectionManager.Instance as a lost connection.
 */
using System;
using Assets.IxvoVo.Scripts.Messaging;
using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace IxvoVo.Messaging
{
    /// <summary>
    /// Factory for incoming messages. It returns a real command only while open and only for a
    /// registered key; in every other case it returns a placeholder.
    /// </summary>
    public class IxvoVoCreateListener : MessageCreatableFactory
    {
        /// <summary>
        /// Set by close and never cleared, so after closing every create call yields a placeholder.
        /// </summary>
        private bool closed = false;

        /// <summary>
        /// Maps the wire key of a message to the command class built for it. Each type is cast to
        /// AbstractUnityCommandInvokeable in create, so a type that does not derive from it, or has
        /// no public parameterless constructor, fails only when its key first arrives.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, Type> COMMANDS =
            new System.Collections.Generic.Dictionary<string, Type>();

        /// <summary>
        /// Every command handed out by create, in creation order. Entries are only added here,
        /// never removed, so close reaches each command ever created.
        /// </summary>
        private System.Collections.Generic.List<AbstractUnityCommandInvokeable> allCreatedCommands =
            new System.Collections.Generic.List<AbstractUnityCommandInvokeable>();

        public IxvoVoCreateListener()
        {
            // Dictionary.Add throws on a repeated key, so listing the same key twice makes this
            // constructor throw.
            COMMANDS.Add(key: "SHUT", value: typeof(ShutdownCommandInvokeable));
            COMMANDS.Add(key: "INIT", value: typeof(InitializeCommandInvokeable));
            COMMANDS.Add(key: "SET_VIS", value: typeof(SetWindowVisibilityCommandInvocable));
            COMMANDS.Add(key: "UP_REND_SET", value: typeof(UpdateRenderSettingsCommandInvokeable));
            COMMANDS.Add(key: "IS_DONE", value: typeof(IsDoneCommandInvokeable));
            COMMANDS.Add(key: "UPD", value: typeof(UpdateCommandInvokeable));
            COMMANDS.Add(key: "REN", value: typeof(RenderCommandInvokeable));
            COMMANDS.Add(key: "DES_ENT", value: typeof(DestroyEntityOrLightCommandInvokeable));
            COMMANDS.Add(key: "UP_LGT", value: typeof(UpdateLightCommandInvokeable));
            COMMANDS.Add(key: "UP_ENT_MESH", value: typeof(UpdateEntityWithMeshCommandInvokeable));
            COMMANDS.Add(key: "SET_AMB_OCC", value: typeof(SetAmbientOcclusionSettingsCommandInvokeable));
            COMMANDS.Add(key: "SET_ICE_ORIG", value: typeof(SetIceWorldOriginCommandInvokeable));
            COMMANDS.Add(key: "INIT_ENT", value: typeof(InitializeEntityCommandInvokeable));
            COMMANDS.Add(key: "RES_CAM", value: typeof(ResetCameraAtSiteCommandInvokeable));
            COMMANDS.Add(key: "GET_WIN_W", value: typeof(GetWindowWidthCommandInvokeable));
            COMMANDS.Add(key: "INIT_ENT_LINES", value: typeof(InitializeEntityWithLinesCommandInvokeable));
            COMMANDS.Add(key: "UP_ENV", value: typeof(UpdateEnvironmentProbeCommandInvokeable));
            COMMANDS.Add(key: "UPD_LYR", value: typeof(UpdateLayerCommandInvokeable));
            COMMANDS.Add(key: "SET_SUN", value: typeof(SetSunTimeAndPositionCommandInvokeable));
            COMMANDS.Add(key: "GET_HWND", value: typeof(GetWindowHandleCommandInvocable));
            COMMANDS.Add(key: "GET_WIN_H", value: typeof(GetWindowHeightCommandInvokeable));
            COMMANDS.Add(key: "WIN_FRONT", value: typeof(BringWindowToFrontCommandInvokeable));
            COMMANDS.Add(key: "LEV_CAM", value: typeof(LevelCameraViewCommandInvokeable));
            COMMANDS.Add(key: "UP_N_PARAM", value: typeof(UpdateNodeParameterCommandInvokeable));
            COMMANDS.Add(key: "SET_ICE_LOC", value: typeof(SetIceWorldLocationCommandInvokeable));
            COMMANDS.Add(key: "UP_ENT_TRANS", value: typeof(UpdateEntityTransformsCommandInvokeable));
            COMMANDS.Add(key: "EXEC_CON", value: typeof(ExecuteConsoleCommandCommandInvokeable));
            COMMANDS.Add(key: "SET_U_CAM", value: typeof(SetUnigineCameraCommandInvokeable));
            COMMANDS.Add(key: "GET_WIN_X", value: typeof(GetWindowXCommandInvokeable));
            COMMANDS.Add(key: "LOAD", value: typeof(LoadLevelCommandInvokeable));
            COMMANDS.Add(key: "TEXTURE_RES", value: typeof(TextureResponseCommandInvocable));
            COMMANDS.Add(key: "MESH_RES", value: typeof(MeshResponseCommandInvocable));
            COMMANDS.Add(key: "ADD_TEX_NAME", value: typeof(AddTextureByNameCommandInvokeable));
            COMMANDS.Add(key: "GET_WIN_Y", value: typeof(GetWindowYCommandInvokeable));
            COMMANDS.Add(key: "SET_GLASS", value: typeof(SetGlassSettingCommandInvokeable));
            COMMANDS.Add(key: "SET_HOLOLENS_CAMERA", value: typeof(SetHololensCameraOffsetCommandInvokeable));
            COMMANDS.Add(key: "START_TRANSITION_TO", value: typeof(StartTransitionToCommandInvokeable));
            COMMANDS.Add(key: "SET_CAM_PARAMS", value: typeof(SetCameraParametersCommandInvokeable));
            COMMANDS.Add(key: "UP_TRACK_POS", value: typeof(UpdateTrackerPositionCommandInvokeable));
            COMMANDS.Add(key: "RESET_COMP_BACK", value: typeof(ResetCompositeSubtractionBackgroundCommandInvokeable));
            COMMANDS.Add(key: "SET_WORLD_CAL_MARKER", value: typeof(SetWorldCalibrationMarkerCommandInvokeable));
            COMMANDS.Add(key: "REPLACE_TEX_REFERENCES", value: typeof(ReplaceTextureReferencesCommandInvokeable));
            COMMANDS.Add(key: "UPDATE_LIST_OF_PLAYERS", value: typeof(UpdateListOfPlayersCommandInvokeable));
            COMMANDS.Add(key: "UPDATE_PLAYER", value: typeof(UpdatePlayerDataCommandInvokeable));
            COMMANDS.Add(key: "ATTACH_ENT", value: typeof(AttachEntityToAvatarCommandInvokeable));
            COMMANDS.Add(key: "UPD_VR_DEST", value: typeof(UpdateVRDestinationCommandInvokeable));
            COMMANDS.Add(key: "DES_VR_DEST", value: typeof(DestroyVRDestinationCommandInvokeable));
            COMMANDS.Add(key: "FILE_NAME", value: typeof(SetIceFileNameCommandInvokeable));
            COMMANDS.Add(key: "UPD_GEN_DAT", value: typeof(UpdateGenericDataCommandInvokeable));
            COMMANDS.Add(key: "CONN_DENIED", value: typeof(ConnectionDeniedCommandInvokeable));
            COMMANDS.Add(key: "UPDATE_YARDSTICK", value: typeof(UpdateYardstickCommandInvokeable));
            COMMANDS.Add(key: "PLYR_LK_ACQD", value: typeof(LockAcquiredCommandInvokeable));
            COMMANDS.Add(key: "PIN_VERFD", value: typeof(PinVerifiedCommandInvokeable));
            COMMANDS.Add(key: "UPD_GSD", value: typeof(UpdateGenericServerDataCommandInvokeable));
            COMMANDS.Add(key: "UNC_GEN_CMD", value: typeof(UncachedGenericCommandInvokeable));
            COMMANDS.Add(key: "DISPMANUINFO", value: typeof(DisplayManufacturingInfoCommandInvocable));
            COMMANDS.Add(key: "INIT_ENT_DRAG", value: typeof(InitializeEntityDraggableCommandInvokeable));
            COMMANDS.Add(key: "UPD_SEL", value: typeof(UpdateSelectionCommandInvocable));
            COMMANDS.Add(key: "SCH_SCR", value: typeof(ScheduleScreenshotCommandInvocable));
            COMMANDS.Add(key: "PLAY_CTRL", value: typeof(PlaybackControlCommandInvocable));
            COMMANDS.Add(key: "ZOOM_TO", value: typeof(ZoomToCommandInvocable));
            COMMANDS.Add(key: "BGMFILE", value: typeof(SendBackgroundMusicFileCommandInvocable));
            COMMANDS.Add(key: "PROGRESS", value: typeof(ProgressCommandInvocable));
            COMMANDS.Add(key: "SETVIDDATA", value: typeof(SetVideoRecorderDataCommandInvokeable));
            COMMANDS.Add(key: "CLR_SOL", value: typeof(ClearSolutionCommandInvocable));
            COMMANDS.Add(key: "MOVE_WIN", value: typeof(MoveWindowCommandInvocable));
            COMMANDS.Add(key: "SEL_CHNG", value: typeof(SelectionChangedCommandInvokeable));
        }

        /// <summary>
        /// Lookup uses the dictionary's default ordinal comparer, so it is case-sensitive. For
        /// example, type "REN" yields a new RenderCommandInvokeable that is added to
        /// allCreatedCommands, while "ren" or "FOO" yields DummyCommandInvokeable("FOO"). A null
        /// type makes ContainsKey throw ArgumentNullException.
        /// </summary>
        public MessageCreateable create(MessageableCreationContext ctx)
        {
            string type = ctx.Type;
            if (!closed && COMMANDS.ContainsKey(type))
            {
                AbstractUnityCommandInvokeable command =
                    (AbstractUnityCommandInvokeable) Activator.CreateInstance(type: COMMANDS[key: type]);
                // Recorded before returning so that close can later reach this instance.
                allCreatedCommands.Add(item: command);
                return command;
            }

            // Unknown types and all types after close still get an object carrying the requested
            // type string, so the caller always receives a non-null result.
            return new DummyCommandInvokeable(type: type);
        }

        /// <summary>
        /// The flag is raised before closing commands, so later create calls stop producing real
        /// commands. Commands close in creation order, and an exception from one stops the loop and
        /// propagates.
        /// </summary>
        public void close()
        {
            closed = true;
            for (int i = 0; i < allCreatedCommands.Count; i++)
            {
                allCreatedCommands[index: i].close();
            }
        }
    }

    /// <summary>
    /// Receives lifecycle events from the message service. Only the closed and crashed events
    /// change application state; the others just log.
    /// </summary>
    class IxvoVoMessageServiceListener : MessageServiceEventListener
    {
        public void messageServiceClosed()
        {
            Debug.Log(message: "messageServiceClosed");
            // A normal close reports the loss using the parameterless overload.
            ConnectionManager.Instance.ConnectionLost();
        }

        public void messageServiceCrashed()
        {
            Debug.Log(message: "messageServiceCrashed");
            // A crash reports the loss with the CRASHED source and two empty strings.
            ConnectionManager.Instance.ConnectionLost(ConnectionStateChangeSource.CRASHED, "", "");
        }

        public void messageServiceStarted()
        {
            Debug.Log(message: "messageServiceStarted");
        }

        public void messageServiceStarting()
        {
            Debug.Log(message: "messageServiceStarting");
        }

        public void messageServiceWillClose()
        {
            Debug.Log(message: "messageServiceWillClose");
        }

        /// <summary>
        /// The service instance passed in is not stored.
        /// </summary>
        public void setMessageService(MessageService<MessageServiceTransport> messageService)
        {
        }
    }

    /// <summary>
    /// Owns one client message service and the factory that feeds it commands. It is created
    /// unconnected; connect starts it and close tears it down.
    /// </summary>
    public class IxvoVoRemoteConnection
    {
        public ClientMessageService messageService { get; private set; }
        private IxvoVoCreateListener incomingMessageListener;

        public IxvoVoRemoteConnection(string transportType, string host, int port, string contextPath,
            string serviceName)
        {
            // The service name and transport URI set here, along with the timeout and attempt
            // limit set below, are fixed when the service is constructed.
            ClientMessageServiceContext context = new ClientMessageServiceContext();
            context.MessageServiceName = serviceName;
            // The comparison is exact and case-sensitive, and only "web_socket" includes the
            // context path. For example, ("web_socket", "localhost", 8080, "ws") gives
            // "web_socket:localhost:8080:ws", while ("tcp", "localhost", 5000, "ws") gives
            // "tcp:localhost:5000" and drops the path.
            if ("web_socket".Equals(transportType))
            {
                context.TransportUri = string.Format("{0}:{1}:{2}:{3}", transportType, host,
                    port, contextPath);
            }
            else
            {
                context.TransportUri = string.Format(format: "{0}:{1}:{2}", arg0: transportType, arg1: host,
                    arg2: port);
            }

            // A 3-second timeout with a single attempt means a failed connect is not retried here.
            context.ConnectTimeout = TimeSpan.FromSeconds(value: 3);
            context.MaxConnectAttempts = 1;

            // Kept in a field so that closeListener can close the commands this factory created.
            incomingMessageListener = new IxvoVoCreateListener();

            // Info, debug, warning and error logging are all on.
            messageService = new ClientMessageService(messageServiceEventListener: new IxvoVoMessageServiceListener(),
                context: context, factory: incomingMessageListener,
                new UnityDebugLoggerFactory(infoEnabled: true, debugEnabled: true, warnEnabled: true, errorEnabled: true));
        }

        /// <summary>
        /// Starts the service built in the constructor. Incoming messages reach the factory only
        /// after this call.
        /// </summary>
        public void connect()
        {
            messageService.start();
        }

        /// <summary>
        /// Commands are closed before the service, so they are shut down while the transport still
        /// exists. If closeListener throws, messageService.close is skipped.
        /// </summary>
        public void close()
        {
            try
            {
                closeListener();
                messageService.close();
            }
            catch (Exception ex)
            {
                Debug.Log(message: ex.Message);
                Debug.Log(message: ex.StackTrace);
                // throw ex restarts the exception's stack trace at this method, so the trace
                // logged just above is the only record of where the failure began.
                throw ex;
            }
        }

        /// <summary>
        /// Public, so it can be called without closing the service. After this call the
        /// still-running service receives only placeholder commands.
        /// </summary>
        public void closeListener()
        {
            incomingMessageListener.close();
        }
    }
}
