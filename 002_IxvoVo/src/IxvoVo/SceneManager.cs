/*
 * Runs UnityTask objects on Unity's main thread. Any thread hands tasks to ScheduleTask, which
 * appends them to a locked incoming list. In capture mode, each Update moves them to a processing
 * list and executes them in batches under a per-frame time budget, but only after
 * startProcessingQueue and while the camera is not being interacted with. IsLoading follows
 * whether tasks or background texture requests are pending, and the end of a fresh start's load
 * counts down frames to a single camera reset. The nested BackgroundQueue runs texture requests on
 * one consumer thread that connection-state changes start and stop, and a disconnect also drops
 * every pending task.
 */
using Assets.IxvoVo.Scripts.Utilities;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using IxvoVo;
using AldeVan;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using UnigineApp;
using UnityEngine;
using static IxvoVo.ScreenshotManager;
using Debug = UnityEngine.Debug;

namespace IxvoVo
{
    public class SceneManager : MonoBehaviour
    {
        /// <summary>
        /// Only created when Settings.captureInGameMode is set. Otherwise it stays null, and
        /// ScheduleRequestTextureInvoker would dereference null.
        /// </summary>
        public BackgroundQueue backgroundQueue;

        /** The global singleton will be set in Awake() */
        static public SceneManager Instance = null;

        private SceneAnalyzer sceneAnalyzer;
        private GameObject sceneAnalyzerGO;

        public GameObject LoadingIndicator;

        private Stopwatch stopwatchMessages = new Stopwatch();
        private Stopwatch timeSinceLastMessage = new Stopwatch();
        private bool freshStart = true;

        /// <summary>
        /// The stopwatch is restarted on every frame that has tasks pending. Until the first such
        /// frame it has never run and reads 0, so callers waiting for a quiet period keep waiting
        /// until at least one task has been seen.
        /// </summary>
        public double SecondsSinceLastMessage { get { return timeSinceLastMessage.Elapsed.TotalSeconds; } }

        /// <summary>
        /// Passed as the display time of the "Loading..." notice shown while tasks are pending.
        /// </summary>
        private const float CAMERA_RESET_WAIT_TIME = 1;

        /// <summary>
        /// incomingTasks is the only list other threads touch, always under its own lock.
        /// tasksToProcess is filled from it in bulk by moveTasksFromIncomingToOutgoing and drained
        /// by executeTasks.
        /// </summary>
        static List<UnityTask> incomingTasks = new List<UnityTask>();
        static List<UnityTask> tasksToProcess = new List<UnityTask>();

        Stopwatch stopwatch = new Stopwatch();

        /// <summary>
        /// Gates execution only: tasks keep accumulating in tasksToProcess while this is false and
        /// run once startProcessingQueue sets it.
        /// </summary>
        private static bool allowProcessingQueue = false;
        public static bool allowTrackingAreaChanges = true;

        /// <summary>
        /// A value of -1 means no camera reset is pending. A positive value is the number of
        /// qualifying frames left before ResetView is called.
        /// </summary>
        int frameCountToResetCamera = -1;

        void Awake()
        {
            // Assigned in Awake so other components can use Instance from their own Start.
            Instance = this;

            stopwatch.Reset();

            sceneAnalyzerGO = new GameObject();
            // The analyzer lives on its own GameObject marked DontDestroyOnLoad, so it survives
            // scene loads independently of this component.
            DontDestroyOnLoad(sceneAnalyzerGO);
            sceneAnalyzer = sceneAnalyzerGO.AddComponent<SceneAnalyzer>();
        }

        public static void startProcessingQueue()
        {
            allowProcessingQueue = true;
        }

        public static void stopProcessingQueue()
        {
            allowProcessingQueue = false;
        }

        void Start()
        {
            Debug.Log(gameObject.name + " started. 1 of 2");

            if (Settings.captureInGameMode)
            {
                createBackgroundQueue();
            }

            
            // The background queue is started and stopped only from this handler, so no texture
            // request is consumed before the first connection.
            ConnectionManager.Instance.ConnectionStateChanged += ConnectionManager_Instance_ConnectionStateChanged;
            

            Debug.Log(gameObject.name + " started. 2 of 2");
        }

        public void createBackgroundQueue()
        {
            backgroundQueue = new BackgroundQueue();
        }

        void OnApplicationQuit()
        {
            if (backgroundQueue != null)
            {
                backgroundQueue.Stop();
            }
        }

        private void ConnectionManager_Instance_ConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source)
        {
            // Starts only on a transition into CONNECTED, so a repeated CONNECTED notification
            // does not restart the queue.
            if (newState == ConnectionState.CONNECTED && oldState != ConnectionState.CONNECTED)
            {
                // start the background queue if connected
                backgroundQueue?.Start();
            }
            else if (newState == ConnectionState.DISCONNECTED)
            {
                if (oldState != ConnectionState.DISCONNECTED)
                {
                    // don't block tracking area scenes the first time connected (if this is a new conenction)
                    allowTrackingAreaChanges = true;
                }

                // The clears run under the incomingTasks lock, so ScheduleTask on another thread
                // cannot add a task between stopping the queue and emptying both lists.
                lock (incomingTasks)
                {
                    // stop the background queue if NOT connected
                    backgroundQueue?.Stop();
                    stopProcessingQueue();
                    incomingTasks.Clear();
                    tasksToProcess.Clear();
                }
                // With receivedAnyTexture false again, ShowLoadingIndicator can show the indicator
                // for the next connection.
                receivedAnyTexture = false;
                UnityEngine.Debug.Log("Setting receivedAnyTexture to false");
            }
        }

        // Update is called once per frame
        void Update()
        {
            // Tasks are executed only in capture mode, while the background thread's health is
            // checked every frame.
            if (Settings.captureInGameMode)
            {
                executeTasks();
            }
            checkBackgroundThreadHealth();
        }

        public void HideLoadingIndicator()
        {
            if (LoadingIndicator != null)
            {
                LoadingIndicator.SetActive(false);
            }
        }

        public void ShowLoadingIndicator()
        {
            // The indicator is shown only when not connected directly and before any texture has
            // arrived. On a head-mounted display it is re-parented under the stage and placed in
            // front of the viewer first.
            if (!Settings.connectDirectlyToICE && !receivedAnyTexture && LoadingIndicator != null)
            {
                if (ClientChooser.isHMD(false))
                {
                    var rootObj = EntityManager.Instance.getStageGameObject();
                    LoadingIndicator.transform.SetParent(rootObj.transform, false);

                    var cam = ClientChooser.getMainCamera();
                    var rig = ICEscapesManager.Instance.getIceScapesOriginObject();
                    // The camera's forward direction is flattened onto the ground plane. For
                    // example, a camera at (0,1.6,0) looking along (0,-0.5,0.866) gives grounded
                    // forward (0,0,1) and places the indicator at (0,1.6,2), at eye height two
                    // units ahead.
                    var groundedForward = cam.transform.forward;
                    groundedForward.y = 0;
                    groundedForward.Normalize();

                    var proposedPosition = cam.transform.position + groundedForward * 2;
                    var forward = (cam.transform.position - proposedPosition).normalized;

                    LoadingIndicator.transform.position = proposedPosition;
                    // LookAt aims the indicator's forward axis straight down, with its up axis
                    // pointing back toward the camera, so its face turns to the viewer whatever
                    // the head pitch was.
                    LoadingIndicator.transform.LookAt(proposedPosition - Vector3.up, forward);
                }

                LoadingIndicator.SetActive(true);
            }
        }

        public bool IsLoading { get { return isLoading; } private set { isLoading = value; } }

        private bool doneWithMessages = false;
        private bool isLoading = false;
        internal bool receivedAnyTexture = false;

        public void DoneWithMessages()
        {
            doneWithMessages = true;
        }

        private string lastTask = null;
        public void executeTasks()
        {
            // This local flag is true only for the normal 3D client. Checks that read
            // Settings.connectDirectlyToICE directly also apply to other client types.
            var connectDirectlyToICE = Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D;

            if (EntityManager.showDebugInfo())
            {
                EntityManager.Instance.updateDebugTasksCount("# of Tasks: " + incomingTasks.Count);
            }
            // hasBackgroundTasks is counted here, so IsLoading stays true while texture requests
            // are still queued even if no main-thread task is left.
            if ((hasBackgroundTasks || incomingTasks.Count > 0 || tasksToProcess.Count > 0))
            {
                frameCountToResetCamera = -1; // this is to prevent any bug where the frameCount went to 0

                if (!IsLoading)
                {
                    IsLoading = true;
                }

                if (allowProcessingQueue && !Settings.connectDirectlyToICE)
                {
                    ApplicationUIState.displayInfoIfRunning("Loading...", CAMERA_RESET_WAIT_TIME, false);
                }
            }
            // Cleared before tasks run, so the check after execution sees only entities loaded by
            // this frame's tasks.
            EntityManager.Instance.EntityLoadedThisFrame = false;

            // Because stopwatchMessages is restarted on every frame that loads an entity, the
            // loading stats are sent once, after more than a second has passed without an entity
            // load.
            if (connectDirectlyToICE && stopwatchMessages.IsRunning)
            {
                if (stopwatchMessages.Elapsed.TotalSeconds > 1f)
                {
                    stopwatchMessages.Stop();
                    stopwatchMessages.Reset();
                    EntityManager.Instance.SendIceLoadingStats();
                    // Reset EntityLoadedThisFrame in case it leaks from Update to subsequent Update
                    EntityManager.Instance.EntityLoadedThisFrame = false;
                }
            }


            // hasBackgroundTasks is for the textures -- without it we might think we're done
            // when we haven't even sent along the texture message
            if (incomingTasks.Count > 0 || tasksToProcess.Count > 0)
            {
                frameCountToResetCamera = -1; // this is to prevent any bug where the frameCount went to 0

                // Marks the last frame with pending tasks; ScreenshotManager waits on this through
                // SecondsSinceLastMessage.
                timeSinceLastMessage.Restart();

                moveTasksFromIncomingToOutgoing();

                if (allowProcessingQueue)
                {
                    var cameraInteracting = false;
                    // Tasks are held back entirely while the tracked camera reports interaction,
                    // so the queue does not stall camera motion.
                    var trackedCamera = MoveCamera.Instance;
                    if (trackedCamera != null)
                    {
                        cameraInteracting = trackedCamera.isCameraInteracting();
                    }

                    if (!cameraInteracting)
                    {
                        // At least five tasks run per frame if available, after which batches
                        // continue only while the frame stays under the time budget: 33 ms by
                        // default, 6 ms on a head-mounted display, and 3333 ms in direct mode
                        // under heavy load.
                        int tasksProcessed = 0;
                        int minTasksToProcess = 5;
                        int maxTasksToProcess = 5;
                        long maxTaskProcessingMS = 33;

                        if (ClientChooser.isHMD(false))
                        {
                            maxTaskProcessingMS = 6;
                        }

                        // During a long drain, incoming tasks are pulled in every 200 ms of
                        // elapsed time, so the work keeps up with new tasks instead of waiting for
                        // the next frame.
                        var MS_TO_RUN_BACKGROUND_TASKS_ON_MAIN_THREAD = 200;

                        stopwatch.Restart();

                        if (connectDirectlyToICE)
                        {
                            if (tasksToProcess.Count > 150)
                            {
                                maxTaskProcessingMS = 3333;
                            }
                            else if (EntityManager.Instance.EntityLoadedThisFrame)
                            {
                                maxTaskProcessingMS = 3333;
                            }
                        }
                        int millisecondsSinceLastBackgroundTaskCheck = MS_TO_RUN_BACKGROUND_TASKS_ON_MAIN_THREAD;

                        // For example, with 12 tasks and a 33 ms budget, the first batch of 5
                        // always runs. Batches of 5 and then 2 follow only if the stopwatch is
                        // still under 33 ms.
                        while (tasksToProcess.Count > 0 && (tasksProcessed < minTasksToProcess || stopwatch.ElapsedMilliseconds < maxTaskProcessingMS))
                        {
                            // The batch size only shrinks within a call; once fewer than five
                            // tasks remain, later batches in the same frame stay at that smaller
                            // size.
                            maxTasksToProcess = Math.Min(maxTasksToProcess, tasksToProcess.Count);
                            var tasksToProcessThisRound = tasksToProcess.GetRange(0, maxTasksToProcess);

                            // The type of each batch's last task is recorded so the final task of
                            // a load can be logged when loading ends.
                            var task = tasksToProcessThisRound.LastOrDefault();
                            lastTask = task.GetType().ToString();
                            foreach (var taskToProcessInCurrentBatch in tasksToProcessThisRound)
                            {
                                taskToProcessInCurrentBatch.Execute();
                                if (EntityManager.showDebugInfo())
                                {
                                    EntityManager.Instance.updateDebugCommandName(taskToProcessInCurrentBatch.GetType().ToString());
                                }
                            }

                            // remove batch of items from the queue
                            tasksToProcess.RemoveRange(0, maxTasksToProcess);

                            // The batch is removed after execution, so any exception from Execute
                            // leaves the batch at the front of the list.
                            tasksProcessed += maxTasksToProcess;

                            // The threshold grows by 200 ms each time it is passed, giving one
                            // pull from the incoming list per 200 ms of elapsed time (at 200, 400,
                            // 600 ms and so on).
                            if (stopwatch.ElapsedMilliseconds > millisecondsSinceLastBackgroundTaskCheck)
                            {
                                moveTasksFromIncomingToOutgoing();

                                millisecondsSinceLastBackgroundTaskCheck += MS_TO_RUN_BACKGROUND_TASKS_ON_MAIN_THREAD;
                            }

                        }

                        // The slow-frame log applies only to the short per-frame budgets; the 3333
                        // ms direct-mode budget is expected to run long.
                        if (maxTaskProcessingMS < 200)
                        {
                            if (stopwatch.ElapsedMilliseconds > 250)
                            {
                                Debug.Log(string.Format("Dequeuing tasks took TOO LONG: {0} ms {1} tasks", stopwatch.ElapsedMilliseconds, tasksProcessed));
                            }
                        }
                    }

                }
            }
            else if (IsLoading && !hasBackgroundTasks)
            {
                // Loading ends only when no main-thread task and no background texture request
                // remain.
                IsLoading = false;
                if (doneWithMessages && freshStart)
                {
                    frameCountToResetCamera = 3; // start watching a countdown to eventually resetting the camera
                }
                // lastTask is cleared after logging, so each load logs its final task once.
                if (lastTask != null)
                {
                    Debug.Log("Last task to process: " + lastTask);
                    lastTask = null;
                }
            }

            // Restarting here starts the one-second quiet period checked near the top of the next
            // executeTasks.
            if (EntityManager.Instance.EntityLoadedThisFrame)
            {
                stopwatchMessages.Restart();
            }

            if (connectDirectlyToICE)
            {
                // this block needs to be run to ensure reset camera when no more tasks but also
                // need to wait until there's certainty if it's a new client that also needs new bounding boxes
                if (frameCountToResetCamera > 0 && EntityManager.Instance.ReceivedMeshes || (timeSinceLastMessage.IsRunning && timeSinceLastMessage.Elapsed.TotalSeconds > 1))
                {
                    // Since && binds tighter than ||, a message gap of more than a second
                    // decrements the counter even when it is -1. On a fresh start the counter is
                    // then at or below zero and the camera resets immediately.
                    frameCountToResetCamera--;

                    // freshStart is cleared after the reset, so the camera is reset at most once
                    // for the life of this component.
                    if (frameCountToResetCamera <= 0 && freshStart)
                    {
                        MoveCamera moveCam = ClientChooser.getMainCamera().GetComponent<MoveCamera>();
                        if (moveCam != null)
                        {
                            moveCam.ResetView(false);
                        }
                        freshStart = false;
                        frameCountToResetCamera = -1;
                    }
                }
            }
            if (EntityManager.showDebugInfo())
            {
                EntityManager.Instance.updateDebugIsLoading(IsLoading ? "Loading..." : "NOT Loading.");
            }
        }

        /// <summary>
        /// Moves everything at once under the lock, keeping the lock short. Tasks keep their
        /// arrival order, appended after any still waiting to be processed.
        /// </summary>
        private static void moveTasksFromIncomingToOutgoing()
        {
            lock (incomingTasks)
            {
                if (incomingTasks.Count > 0)
                {
                    tasksToProcess.AddRange(incomingTasks);
                    incomingTasks.Clear();
                }
            }
        }

        /// <summary>
        /// Can be called from any thread. The task runs later on the main thread, in a frame where
        /// executeTasks processes it.
        /// </summary>
        public static void ScheduleTask(UnityTask task)
        {
            lock (incomingTasks)
            {
                incomingTasks.Add(task);
            }
        }

        /// <summary>
        /// Unlike textures, the mesh request is issued immediately on the calling thread rather
        /// than through the background queue.
        /// </summary>
        internal void ScheduleRequestMeshInvoker(long meshId)
        {
            var invoker = ConnectionManager.Instance.getCommand(typeof(RequestMeshCommandInvoker)) as RequestMeshCommandInvoker;
            if (invoker != null)
            {
                invoker.requestMesh(meshId);
            }
        }

        /// <summary>
        /// The texture request is wrapped in a delegate so it runs on the consumer thread instead
        /// of the caller's.
        /// </summary>
        public void ScheduleRequestTextureInvoker(long textureId)
        {
            backgroundQueue.Submit(new BackgroundQueue.BackgroundQueueTask(() => RequestTexture(textureId)));
        }

        private void RequestTexture(long textureId)
        {
            // The request is skipped when the connection has no texture command registered.
            var invoker = ConnectionManager.Instance.getCommand(typeof(RequestTextureCommandInvoker)) as RequestTextureCommandInvoker;
            if (invoker != null)
            {
                invoker.requestTexture(textureId);
            }
        }

        private void checkBackgroundThreadHealth()
        {
            if (backgroundQueue != null)
            {
                backgroundQueue.checkHealth();
            }
        }

        #region Usage for Background Thread According to 1.x

        /// <summary>
        /// Set by Submit and cleared by the consumer thread when it finds its queue empty.
        /// executeTasks reads it to keep the loading state alive while texture requests are
        /// outstanding.
        /// </summary>
        private static bool hasBackgroundTasks = false;

        /// <summary>
        /// A single consumer thread drains submitted delegates in batches. running tells it whether
        /// to keep looping, and the queue list doubles as the monitor for Wait and Pulse.
        /// </summary>
        public class BackgroundQueue
        {
            private AutoResetEvent queueLock;
            private bool running;
            private Thread consumerThread;
            private List<BackgroundQueueTask> queue;
            public delegate void BackgroundQueueTask();

            public BackgroundQueue()
            {
                queueLock = new AutoResetEvent(false);
                running = false;
                queue = new List<BackgroundQueueTask>();
            }

            /// <summary>
            /// The thread is created only if none exists, so calling Start again after it is
            /// running only sets running.
            /// </summary>
            public void Start()
            {
                Debug.Log("Starting background texture request thread");
                if (consumerThread == null)
                {
                    consumerThread = new Thread(new ThreadStart(Consume));
                    consumerThread.Name = "background texture request thread";
                    consumerThread.IsBackground = true;
                    try
                    {
                        consumerThread.Start();
                    }
                    catch (Exception e)
                    {
                        Debug.Log("Caught exception while starting background texture thread: " + e.Message);
                    }
                }
                running = true;
            }

            /// <summary>
            /// Clearing running makes the consumer skip any remaining tasks in its current batch
            /// and leave its loop once it wakes. Pending tasks are discarded as well.
            /// </summary>
            public void Stop()
            {
                running = false;
                if (consumerThread != null)
                {
                    Debug.Log("Stopping background texture request thread");
                    consumerThread = null;
                }

                // clear the pending queue
                lock (queue)
                {
                    queue.Clear();
                }
            }

            /// <summary>
            /// Checked every frame from Update. A consumer that has exited while running is still
            /// true is replaced with a new thread.
            /// </summary>
            public void checkHealth()
            {
                if (running)
                {
                    if (consumerThread == null)
                    {
                        Debug.Log("Background texture thread is null!");
                        return;
                    }
                    else if (!consumerThread.IsAlive)
                    {
                        Debug.Log("Background texture thread is dead! Restarting it");
                        consumerThread = null;
                        consumerThread = new Thread(new ThreadStart(Consume));
                        consumerThread.Name = "background texture request thread";
                        consumerThread.IsBackground = true;
                        try
                        {
                            consumerThread.Start();
                        }
                        catch (Exception e)
                        {
                            Debug.Log("Caught exception while starting background texture thread: " + e.Message);
                        }
                    }
                }
            }

            /// <summary>
            /// The queue is swapped into a local list under the lock, so tasks execute without
            /// holding it and Submit never waits on a running request.
            /// </summary>
            private void Consume()
            {
                var queueToSend = new List<BackgroundQueueTask>();

                while (running)
                {

                    lock (queue)
                    {
                        queueToSend.AddRange(queue);
                        queue.Clear();
                    }

                    foreach (var task in queueToSend)
                    {
                        if (running)
                        {
                            task();
                        }
                    }

                    queueToSend.Clear();

                    // The emptiness check and Monitor.Wait happen under one lock, so a Submit
                    // cannot slip in between them and its Pulse cannot be missed. Wait releases
                    // the lock while sleeping.
                    lock (queue)
                    {
                        if (queue.Count == 0)
                        {
                            hasBackgroundTasks = false;
                            Monitor.Wait(queue);
                        }
                    }
                }
            }

            /// <summary>
            /// Pulse wakes the consumer if it is waiting. hasBackgroundTasks is set under the same
            /// lock that the consumer uses to clear it.
            /// </summary>
            public void Submit(BackgroundQueueTask task)
            {
                lock (queue)
                {
                    queue.Add(task);
                    hasBackgroundTasks = true;
                    Monitor.Pulse(queue);
                }
            }
        }
        #endregion

    }
}
