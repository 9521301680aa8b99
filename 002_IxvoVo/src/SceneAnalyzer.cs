/*
 * Watches rendering cost on every Update. It keeps a 15-frame rolling frame rate, and that rate
 * decides when to raise the performance or visuals prompts and when to log and send reports. It
 * also logs vertex totals whenever they pass the next 200000-vertex step. Vertex totals come from
 * three sources: direct addVertices calls with counts, coroutines that walk a GameObject's mesh
 * filters and skinned renderers, and a recount of the ICE scapes root. Each source sets the
 * countVertices flag through allowUpdate, and reportVertices consumes that flag at most once every
 * five seconds.
 */
using IxvoVo;
using UnityEngine;
using System.Collections;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class SceneAnalyzer : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake; if several instances exist, the last one to wake is the one stored.
    /// </summary>
    public static SceneAnalyzer Instance;

    /// <summary>
    /// Chooses how a finished count is stored: IceScapes replaces numVerticesInIceScapes, while
    /// Elsewhere adds to numVerticesElsewhereDrawn.
    /// </summary>
    public enum VertexCountType { IceScapes, Elsewhere };

    /// <summary>
    /// The first logging threshold and the step it advances by; reportVertices moves
    /// verticesThreshold only in steps of this size.
    /// </summary>
    public const long INITIAL_VERTICES_THRESHOLD = 200000;
    public const long VERTICES_THRESHOLD_INCREMENT = 200000;

    private long verticesThreshold = INITIAL_VERTICES_THRESHOLD;

    /// <summary>
    /// Seconds required between sent reports. It doubles after each send until it reaches 240, and
    /// resetResportTime is not involved; resetReportTime restores 120.
    /// </summary>
    private long reportTimeInterval = 120;

    public float[] MEMORY_THRESHOLDS = { 0, 0.2f, 0.4f, 0.6f, 0.7f, 0.8f, 0.9f, 0.95f, 0.975f, 1.0f };
    public int memoryThresholdIndex = 0; // for memory

    private float lastVerticesThresholdCheck = 0;
    internal bool countVertices = false;
    /// <summary>
    /// numVerticesDrawn and numVerticesInCache grow only through addVertices with counts.
    /// numVerticesElsewhereDrawn grows through GameObject counts, and numVerticesInIceScapes is
    /// overwritten by each scape recount. The drawn total used for logs and reports sums
    /// numVerticesDrawn, numVerticesElsewhereDrawn and numVerticesInIceScapes; the cache count is
    /// reported separately.
    /// </summary>
    internal long numVerticesDrawn = 0;
    internal long numVerticesInCache = 0;
    internal long numVerticesElsewhereDrawn = 0;
    internal long numVerticesInIceScapes = 0;

    private float lastMemoryThresholdCheck = 0;
    private float lastLogTime = 0;

    private float lastReportTime = 0;


    /// <summary>
    /// Ring buffer of the last 15 frame deltas, written at frameCounterIndex, which wraps at 15;
    /// the sum of its entries gives the rolling frame rate.
    /// </summary>
    private float[] elapsedTimes = new float[15];

    private float lastFrameTime = 0;
    private int frameCounterIndex = 0;

    private float lastCumulativeTime = 0;


    /// <summary>
    /// Set at each log to half and double the logged rate; a rate outside this band allows a new
    /// log after 5 seconds instead of 60.
    /// </summary>
    private float lastLowFPS = 1;
    private float lastHighFPS = 1;

    /// <summary>
    /// Running mean of avgFPS, sampled about once a second. It is seeded as if one 30 FPS sample
    /// had already been taken, which is why countFPSCalculation starts at 1.
    /// </summary>
    internal double cumulativeAvgFPS = 30.0;
    private long countFPSCalculation = 1;

    /// <summary>
    /// Consecutive Update calls with full frame rate allowed; it is cleared whenever full frame
    /// rate is not allowed, and logging waits until it exceeds 20.
    /// </summary>
    private long fullFrameRateInARow = 0;

    /// <summary>
    /// Earliest times at which each sample counter may advance again, so each counter moves at most
    /// once per second, with longer pauses after a trigger.
    /// </summary>
    private float nextLowCountTime = 0;
    private float nextDismissLowTime = 0;
    private float nextUpperGreenCountTime = 0;
    private float nextLimitViewDistance = 0;

    private bool dontShowLimitViewDistanceDialog = false;

    private bool initialVirtualValueFound = false;
    private int countLowFPS;
    private int countDismissLowFPS;
    private int countUpperGreenFPS;

    /// <summary>
    /// Raised here when a prompt should be shown, while
    /// hidePerformanceOptimizationOptionsIfNotOpened is raised after enough good seconds; nothing
    /// in this class clears either flag.
    /// </summary>
    internal static bool showPerformanceOptimizationOptions = false;
    internal static bool hidePerformanceOptimizationOptionsIfNotOpened = false;
    /// <summary>
    /// Static and not cleared by reset or resetFPSCounts, so once three prompts have fired, every
    /// later one can also open the view-distance dialog.
    /// </summary>
    private static int countShowPerformanceOptimizationOptions = 0;

    internal int avgFPS = 0;

    private void Awake()
    {
        Instance = this;
    }

    void Start()
    {
    }

    /// <summary>
    /// Restarts vertex tracking by clearing all counters, the threshold and the memory index,
    /// starting a fresh scape recount, and flagging the totals for the next check.
    /// </summary>
    public void reset()
    {
        verticesThreshold = INITIAL_VERTICES_THRESHOLD;
        memoryThresholdIndex = 0;
        numVerticesDrawn = 0;
        numVerticesInCache = 0;
        numVerticesElsewhereDrawn = 0;
        numVerticesInIceScapes = 0;
        countVerticesInIceScapes();
        allowUpdate();
    }

    /// <summary>
    /// Adds precounted vertices; verticesInCache only feeds the in-memory figure and is not part of
    /// the drawn total.
    /// </summary>
    public void addVertices(long verticesDrawn, long verticesInCache=0)
    {
        numVerticesDrawn += verticesDrawn;
        numVerticesInCache += verticesInCache;
        allowUpdate();
    }
    
    public void countVerticesInIceScapes()
    {
        // Needs ICEscapesManager.Instance to exist; the count lands a frame or more later, when
        // the coroutine finishes.
        StartCoroutine(countVerticesInObject(ICEscapesManager.Instance.gameObject, VertexCountType.IceScapes));
    }
    public void addVertices(GameObject go)
    {
        StartCoroutine(countVerticesInObject(go, VertexCountType.Elsewhere));
    }

    /// <summary>
    /// Sums vertexCount over the shared meshes of active children, since GetComponentsInChildren is
    /// called without includeInactive; a mesh used by several renderers is counted once per
    /// renderer.
    /// </summary>
    public IEnumerator countVerticesInObject(GameObject go, VertexCountType countType)
    {
        Stopwatch timer = Stopwatch.StartNew();
        long numVertices = 0;
        MeshFilter[] meshes = go.GetComponentsInChildren<MeshFilter>();
        if (meshes != null)
        {
            for (int i = 0; i < meshes.Length; i++)
            {
                if (meshes[i] != null)
                {
                    Mesh mesh = meshes[i].sharedMesh;
                    if (mesh != null)
                    {
                        numVertices += mesh.vertexCount;
                    }
                }
                // Once more than 6 ms have been spent, the coroutine waits a frame and restarts
                // the timer, so a large hierarchy is counted across frames instead of stalling
                // one.
                if (timer.ElapsedMilliseconds > 6)
                {
                    yield return null;
                    timer.Restart();
                }
            }
        }
        SkinnedMeshRenderer[] skmeshes = go.GetComponentsInChildren<SkinnedMeshRenderer>();
        if (skmeshes != null)
        {
            for (int i = 0; i < skmeshes.Length; i++)
            {
                if (skmeshes[i] != null)
                {
                    Mesh mesh = skmeshes[i].sharedMesh;
                    if (mesh != null)
                    {
                        numVertices += mesh.vertexCount;
                    }
                }
                if (timer.ElapsedMilliseconds > 6)
                {
                    yield return null;
                    timer.Restart();
                }
            }
        }

        if (countType == VertexCountType.IceScapes)
        {
            numVerticesInIceScapes = numVertices;
        } else if (countType == VertexCountType.Elsewhere)
        {
            numVerticesElsewhereDrawn += numVertices;
        }
        allowUpdate();
    }
    /// <summary>
    /// Clears the three sample streaks so that each prompt needs a fresh run of samples.
    /// </summary>
    internal void resetFPSCounts()
    {
        countLowFPS = 0;
        countDismissLowFPS = 0;
        countUpperGreenFPS = 0;
    }



    public void allowUpdate()
    {
        countVertices = true;
    }
    internal void resetReportTime()
    {
        reportTimeInterval = 120;
    }
    /// <summary>
    /// The client type is checked in order: mobile HMD, then other HMD, then windowed AR, then the
    /// desktop default. Because the mobile check comes first, its values take precedence; a
    /// non-mobile HMD gets 40 here, 59 for yellow/green and 90 for max.
    /// </summary>
    internal static float getRedYellowThreshold()
    {
        float threshold = 14f;
        if (ClientChooser.isMobileHMD())
        {
            threshold = 45f;
        }
        else if (ClientChooser.isHMD(false))
        {
            threshold = 40f;
        }
        else if (ClientChooser.isWindowedARClient())
        {
            threshold = 11f;
        }
        return threshold;
    }
    internal static float getYellowGreenThreshold()
    {
        float threshold = 29f;
        if (ClientChooser.isMobileHMD())
        {
            threshold = 59f;
        }
        else if (ClientChooser.isHMD(false))
        {
            threshold = 59f;
        }
        else if (ClientChooser.isWindowedARClient())
        {
            threshold = 19f;
        }
        return threshold;
    }
    /// <summary>
    /// Midpoint between the yellow/green and max thresholds: on desktop (29+60)/2 = 44.5, and on a
    /// non-mobile HMD (59+90)/2 = 74.5.
    /// </summary>
    internal static float getUpperHalfGreenThreshold()
    {
        return 0.5f * (getYellowGreenThreshold() + getMaxGreenThreshold());
    }
    internal static float getMaxGreenThreshold()
    {
        float threshold = 60f;
        if (ClientChooser.isMobileHMD())
        {
            threshold = 70f;
        }
        else if (ClientChooser.isHMD(false))
        {
            threshold = 90f;
        }
        else if (ClientChooser.isWindowedARClient())
        {
            threshold = 30f;
        }
        return threshold;
    }

    private void reportFPS()
    {
        // While full frame rate is off, the rate reads 0 and every streak restarts. lastFrameTime
        // is not updated on this path, so the first delta afterwards spans the whole pause.
        if (!ApplicationStateManager.Instance.AllowFullFrameRate)
        {
            avgFPS = 0;
            fullFrameRateInARow = 0;
            resetFPSCounts();
            return;
        }

        fullFrameRateInARow++;



        float time = Time.time;

        // Dividing the frame count by the summed deltas gives frames per second: 15 deltas
        // totalling 0.5 s yield 30 FPS.
        float deltaTime = (time - lastFrameTime);
        elapsedTimes[frameCounterIndex] = deltaTime;  
        frameCounterIndex++;
        frameCounterIndex = frameCounterIndex % 15;
        float avgFrameRate = 0;
        for (int i = 0; i < 15; i++)
        {
            avgFrameRate += elapsedTimes[i];
        }
        if (avgFrameRate > 0)
        {
            avgFrameRate = 15.0f/avgFrameRate;
        } else
        {
            avgFrameRate = 0;
        }

        avgFPS = Mathf.RoundToInt(avgFrameRate);

        // Folds the current avgFPS into the running mean about once a second; for example, a mean
        // of 30 over 1 sample plus a 20 FPS sample gives (30+20)/2 = 25 over 2.
        if (Time.time > lastCumulativeTime + 1.0f)
        { 
            lastCumulativeTime = Time.time;
            double cumulative = cumulativeAvgFPS * countFPSCalculation;
            cumulativeAvgFPS = (cumulative + avgFPS) / (countFPSCalculation + 1);
            countFPSCalculation++;
        }

        // Prompts are judged only when no scene is loading, no reflection probe is rendering, the
        // interactive queue is empty and video recording is off.
        if (!SceneManager.Instance.IsLoading && (EntityManager.Instance.numReflectionProbesRendering == 0) && EntityManager.updateInteractiveQueue.Count == 0 &&
            !SettingsManager.Instance.VideoRecorderModeActive)
        {
            float redYellowThreshold = getRedYellowThreshold();
            // Low samples are taken at most once a second, and any frame above the threshold
            // clears the streak. The prompt therefore needs 4 such samples in a row on an HMD, or
            // 7 elsewhere.
            if (avgFPS <= redYellowThreshold)
            {
                if (Time.time > nextLowCountTime)
                {
                    countLowFPS++;
                    nextLowCountTime = Time.time + 1;
                    if (countLowFPS >= (ClientChooser.isHMD(false) ? 4 : 7))
                    {
                        // With a direct ICE connection the prompt is raised outright. Otherwise it
                        // is raised only when the mode is not already Performance and the AR view
                        // or the running state is active.
                        if (Settings.connectDirectlyToICE)
                        {
                            PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.ShowIncreasePerformance;
                            showPerformanceOptimizationOptions = true;
                        }
                        else
                        {
                            bool arAppActive = false;
                            if (ClientChooser.isWindowedARClient())
                            {
                                arAppActive = MobileUIRootActions.Instance.CurrentState == MobileUIRootActions.UIState.AR
                                              || MobileUIRootActions.Instance.CurrentState == MobileUIRootActions.UIState.ARFullscreen;
                            }
                            else
                            {
                                arAppActive = ApplicationUIState.getState() == UIState.Running;
                            }

                            if (!RenderingManager.Instance.performanceMode.Equals("Performance") & arAppActive)
                            {
                            PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.ShowIncreasePerformance;
                                showPerformanceOptimizationOptions = true;
                        }
                            Debug.Log("This IxvoVo Client device is struggling with FRAME RATE. FPS : " + avgFrameRate);
                        }

                        // After a trigger the streak restarts, and sampling pauses for 5 s on an
                        // HMD or 20 s elsewhere.
                        countShowPerformanceOptimizationOptions++;
                        countLowFPS = 0;
                        nextLowCountTime = Time.time + (ClientChooser.isHMD(false) ? 5 : 20);

                        bool allowShowViewDistanceDialog = Settings.demosAndShows && !dontShowLimitViewDistanceDialog;
                        // From the third trigger on, in demo mode and unless the user has opted
                        // out, a non-Maltese HMD limits view distance to 12 and asks whether to
                        // keep it. Declining calls setupLimitingDistance(false, 7f), and both
                        // paths block repeats for 30 s.
                        if (allowShowViewDistanceDialog && countShowPerformanceOptimizationOptions >= 3 && Time.time > nextLimitViewDistance)
                        {
                            if (ClientChooser.isHMD(false) && !ClientChooser.Maltese)
                            {
                                ClientChooser.setupLimitingDistance(true, 12);
                                nextLimitViewDistance = Time.time + 30f;
                                ApplicationUIState.showYesNoDialog("Limit View Distance", "Your performance is struggling.  So, your view distance has been limited.  Would you like to keep this setting?", () => { },
                                    () => { ClientChooser.setupLimitingDistance(false, 7f); nextLimitViewDistance = Time.time + 30f; }, true, dontShowLimitViewDistanceDialog,
                                    () => { dontShowLimitViewDistanceDialog = !dontShowLimitViewDistanceDialog; });
                            }
                        }
                    }
                }
            } else
            {
                countLowFPS = 0;
            }

            // Good samples also count once per second, and the count needed equals the red/yellow
            // value itself: 14 seconds above 14 FPS on desktop. The hide flag is then raised and
            // counting pauses for 20 s.
            if (avgFPS > redYellowThreshold)
            {
                if (Time.time > nextDismissLowTime)
                {
                    countDismissLowFPS++;
                    nextDismissLowTime = Time.time + 1;
                    if (countDismissLowFPS >= redYellowThreshold)
                    {
                        hidePerformanceOptimizationOptionsIfNotOpened = true;
                        countDismissLowFPS = 0;
                        nextDismissLowTime = Time.time + 20; // time is seconds until count starts up again
                    }
                }
            } else
            {
                countDismissLowFPS = 0;
            }
            // Twelve one-second samples above the upper-half green mark raise the visuals prompt
            // unless the mode is already Visuals. Without a direct ICE connection, the AR view or
            // running state must also be active; the counter then rests for 60 s.
            if (avgFPS > getUpperHalfGreenThreshold())
            {
                if (Time.time > nextUpperGreenCountTime)
                {
                    countUpperGreenFPS++;
                    nextUpperGreenCountTime = Time.time + 1;
                    if (countUpperGreenFPS >= 12)
                    {
                        if (Settings.connectDirectlyToICE)
                        {
                            if (!RenderingManager.Instance.performanceMode.Equals("Visuals")) {
                                PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.ShowIncreaseVisuals;
                            showPerformanceOptimizationOptions = true;
                        }
                        }
                        else
                        {
                            bool arAppActive = false;
                            if (ClientChooser.isWindowedARClient())
                            {
                                arAppActive = MobileUIRootActions.Instance.CurrentState == MobileUIRootActions.UIState.AR
                                              || MobileUIRootActions.Instance.CurrentState == MobileUIRootActions.UIState.ARFullscreen;
                            }
                            else
                            {
                                arAppActive = ApplicationUIState.getState() == UIState.Running;
                            }

                            if (!RenderingManager.Instance.performanceMode.Equals("Visuals") & arAppActive)
                            {
                                PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.ShowIncreaseVisuals;
                                showPerformanceOptimizationOptions = true;
                            }
                            if (arAppActive)
                        {
                            Debug.Log("This IxvoVo Client device is achieving great FRAME RATE. FPS : " + avgFrameRate);
                        }
                        }
                        countUpperGreenFPS = 0;
                        nextUpperGreenCountTime = Time.time + 60; // time is seconds until count starts up again
                    }
                }
            }
            else
            {
                countUpperGreenFPS = 0;
            }
        }


        if (ApplicationStateManager.Instance.AllowFullFrameRate)
        {
            // By the 21st consecutive allowed frame, all 15 buffered deltas were taken during the
            // current run, including the replacement of the delta that spanned the pause.
            if (fullFrameRateInARow > 20)
            {
                // Logs every 60 s, or after 5 s if the rate has left the band of half to double
                // the last logged rate; after logging 40 FPS, a rate under 20 or over 80 logs
                // again.
                if ((time > lastLogTime + 60) || 
                    ((time > lastLogTime + 5) && (avgFrameRate < lastLowFPS || avgFrameRate > lastHighFPS)))
                {
                    string siteLocation = ICEscapesManager.Instance.currentSiteLocation != null ? ICEscapesManager.Instance.currentSiteLocation : "World Center";
                    Debug.Log(Settings.IceFileName+" : FPS : " + avgFrameRate + ", " + cumulativeAvgFPS + ", " +
                        RenderingManager.Instance.performanceMode + ", " + RenderingManager.Instance.current3dStyle + ","+
                        (ICEscapesManager.Instance.currentIceScape != null ? ICEscapesManager.Instance.currentIceScape.name:"Empty")+","+
                        siteLocation);
                    bool sendReport = false;
                    // A report is sent only with a direct ICE connection, and only from within a
                    // log. The interval goes from 120 to 240 and stays there, since 240 is not
                    // below 240.
                    if (Settings.connectDirectlyToICE && (time > lastReportTime + reportTimeInterval))
                    {
                        sendReport = true;
                    }
                    lastLogTime = time;
                    lastLowFPS = avgFrameRate * 0.5f;
                    lastHighFPS = avgFrameRate * 2;
                    if (sendReport)
                    {
                        if (reportTimeInterval < 240)
                        {
                            reportTimeInterval = reportTimeInterval * 2;
                        }
                        lastReportTime = time;
                        UnigineApp.Messaging.Command.Invoker.GenericCommandInvoker genericCommandInvoker = (UnigineApp.Messaging.Command.Invoker.GenericCommandInvoker)ConnectionManager.Instance.getCommand(typeof(UnigineApp.Messaging.Command.Invoker.GenericCommandInvoker));
                        if (genericCommandInvoker != null)
                        {
                            string cmdType = (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D) ? "3d_fps" : "hmd_fps";
                            // The message has two sections joined by ';', each of the form
                            // type=comma-separated values: timing and style come first, then scene
                            // statistics with the vertex breakdown and entity counts.
                            string cmdMessage = cmdType + "=" + time + "," + avgFPS + "," + cumulativeAvgFPS + "," + RenderingManager.Instance.performanceMode + "," +
                                RenderingManager.Instance.current3dStyle + "," + (ICEscapesManager.Instance.currentIceScape != null ? ICEscapesManager.Instance.currentIceScape.name : "Empty") + "," +
                                siteLocation;
                            long totalVertices = numVerticesDrawn + numVerticesElsewhereDrawn + numVerticesInIceScapes;
                            string sceneStats = time + "," + Settings.IceFileName + ",vertices " +
                                totalVertices + "," + numVerticesDrawn + "," + numVerticesElsewhereDrawn + "," + numVerticesInIceScapes + "," + numVerticesInCache +
                                ",Entities " + EntityManager.Instance.Entities.Count + ",Meshes " + EntityManager.Instance.Meshes.Count + ",Lights " + EntityManager.Instance.Lights.Count +
                                ",Shadows " + EntityManager.Instance.LightsWithShadows.Count + ",Textures " + EntityManager.Instance.Textures.Count + ",Materials " + EntityManager.Instance.Materials.Count +
                                ",Reflection Probes " + EntityManager.Instance.reflectionProbes.Count;

                            cmdType = (ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D) ? "3d_scene_stats" : "hmd_scene_stats";

                            cmdMessage = cmdMessage + ";" + cmdType + "=" + sceneStats;
                            genericCommandInvoker.sendCommand(-1, "REPORT", cmdMessage);
                        }
                    }
                }
            }
        }

        lastFrameTime = time;
    }


    private void reportMemory()
    {
        if (Time.time > lastMemoryThresholdCheck + 5.0f)
        {  
            lastMemoryThresholdCheck = Time.time;
        }
    }

    /// <summary>
    /// The check runs at most every five seconds, and only after new counts were flagged. Starting
    /// from 200000 with a total of 650000, the loop stops at 600000 (800000 is not below 650000);
    /// that value is logged and the next threshold becomes 800000.
    /// </summary>
    private void reportVertices()
    {
        if (countVertices && (Time.time > lastVerticesThresholdCheck + 5.0f))
        {
            countVertices = false;
            lastVerticesThresholdCheck = Time.time;
            long totalVertices = numVerticesDrawn + numVerticesElsewhereDrawn + numVerticesInIceScapes;
            if (totalVertices > verticesThreshold)
            {
                while (verticesThreshold + VERTICES_THRESHOLD_INCREMENT < totalVertices)
                {
                    verticesThreshold += VERTICES_THRESHOLD_INCREMENT;
                }

                Debug.Log(Settings.IceFileName+" : Vertex threshold hit: " + verticesThreshold);
                Debug.Log("Number of vertices drawn in the scene: " + totalVertices + ", " + numVerticesDrawn + " meshes, " + numVerticesElsewhereDrawn + " other, "
                    + numVerticesInIceScapes+" scapes.");
                Debug.Log("Number of vertices stored in memory from ICE: " + numVerticesInCache);
                verticesThreshold = verticesThreshold + VERTICES_THRESHOLD_INCREMENT;
            }
        }
    }



    // Update is called once per frame
    void Update()
    {
        reportFPS();

        reportMemory();

        reportVertices();
    }
}
