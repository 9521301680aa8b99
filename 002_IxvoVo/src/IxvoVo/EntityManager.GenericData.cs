using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Assets.IxvoVo.Scripts.Camera;
using ZENBEVIO.UI;
using UnigineApp.Messaging.Command.Invoker;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Rendering;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using UnityEngine.Video;

namespace IxvoVo {
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject {
        internal void updateGenericData(string key, string value) {
            lock(genericDataFromICE) {
                if(genericDataFromICE.ContainsKey(key)) {
                    genericDataFromICE.Remove(key);
                }
                genericDataFromICE.Add(key, value);

                if(key.Equals("SIGNAL")) {
                    string[] s = value.Split(';');
                    if(s.Length == 2) {
                        if(s[0].Equals("Tell Geisha Done With Messages")) {
                            SceneManager.Instance.DoneWithMessages();
                        }
                        if(showDebugInfo()) {
                            long t = long.Parse(s[1]);
                            DateTimeOffset offset = DateTimeOffset.FromUnixTimeMilliseconds(t);
                            DateTime localTime = offset.LocalDateTime;
                            updateDebugIceSignal(s[0] + " ICE: " + localTime.ToLongTimeString() + " G: " + DateTime.Now.ToLongTimeString());
                        }
                    }
                } else if(key.StartsWith(VIDEO_PLAYBACK_KEY_STRING)) {
                    string[] s = key.Split(':');
                    if(s.Length == 2) {
                        long pid = long.Parse(s[1]);
                        if(value.ToLower().Equals("pause")) {
                            if(videoPlaybackStates.ContainsKey(pid)) {
                                videoPlaybackStates.Remove(pid);
                            }
                            videoPlaybackStates.Add(pid, VideoPlaybackState.Paused);
                            updateVideoPlaybackState(pid, false);
                        } else if(value.ToLower().Equals("start")) {
                            if(videoPlaybackStates.ContainsKey(pid)) {
                                videoPlaybackStates.Remove(pid);
                            }
                            videoPlaybackStates.Add(pid, VideoPlaybackState.Running);
                            updateVideoPlaybackState(pid, false);
                        } else if(value.ToLower().Equals("sync")) {
                            if(!videoPlaybackStates.ContainsKey(pid)) {
                                videoPlaybackStates.Add(pid, VideoPlaybackState.Running);
                            }
                            updateVideoPlaybackState(pid, true);
                        }
                    }
                } else if(key.Equals(REALTIME_RENDER_MODE)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.set3dStyle(value);
                    }
#endif
                } else if(key.Equals(USER_CONFIG_LIMIT_VIEW_DISTANCE)) {
                    ClientChooser.setupLimitingDistance(bool.Parse(value), ClientChooser.MalteseLimitDistance);
                } else if(key.Equals(USER_CONFIG_LIMIT_VIEW_DISTANCE_VALUE)) {
                    ClientChooser.MalteseLimitDistance = float.Parse(value);
                    ClientChooser.setupLimitingDistance(ClientChooser.Maltese, ClientChooser.MalteseLimitDistance);
                } else if(key.Equals(USER_CONFIG_CAMERA_HEIGHT_LIMIT)) {
                    Settings.cameraHeightMinimum = float.Parse(value);
                } else if(key.Equals(USER_CONFIG_ALLOW_INTERACTIVITY)) {
                    Settings.AllowInteractivity = bool.Parse(value);
                } else if(key.Equals(GRID_VISIBILITY)) {
                    bool v = bool.Parse(value);
                    if(UserInteractionManager.Instance.infiniteGrid != null) {
                        UserInteractionManager.Instance.infiniteGrid.SetGridVisible(v);
                    }
                    EmptyWorld.Instance.updateBackdropVisibility();
                } else if(key.Equals(BACKDROP_VISIBILITY)) {
#if !(GEISHA)
                    bool v = bool.Parse(value);
                    EmptyWorld.Instance.setBackdropVisibility(v);
                    if(UserInteractionManager.Instance.infiniteGrid != null) {
                        UserInteractionManager.Instance.infiniteGrid.updateGridVisibility();
                    }
#endif
                } else if(key.Equals(ICESCAPES_MODE_STRING)) {
#if !(GEISHA)
                    iceScapesEnabled = bool.Parse(value);
                    updateIceScapesDependencies();
#endif
                } else if(key.Equals(USER_CONFIG_ALLOW_ICESCAPES)) {
#if !(GEISHA)
                    bool was = iceScapesAllowedFromIce;
                    iceScapesAllowedFromIce = bool.Parse(value);
                    if(was != iceScapesAllowedFromIce) {
                        updateIceScapesDependencies();
                        if(iceScapesEnabled) {
                            PerformanceOptionsUI.switchWorldToLastSent();
                        } else {
                            PerformanceOptionsUI.switchWorldToEmpty();
                        }
                    }
#endif
                } else if(key.Equals(ICESCAPES_LEVEL_STRING)) {
#if !(GEISHA)
                    lastLevelSentByIce = value;
                    if(iceScapesAllowedFromIce && (Settings.connectDirectlyToICE || iceScapesAllowedForIxvoVo)) {
                        tryToLoadLevel = value;
                    }
#endif
                } else if(key.Equals(ICESCAPES_SITE_STRING)) {
#if !(GEISHA)
                    lastSiteSentByIce = value;
                    if(iceScapesAllowedFromIce && (Settings.connectDirectlyToICE || iceScapesAllowedForIxvoVo)) {
                        ICEscapesManager.Instance.setIceScapesSiteLocation(value);
                    }
#endif
                } else if(key.Equals(ICESCAPES_ORIGIN_STRING)) {
#if !(GEISHA)
                    if(Settings.captureInGameMode) {
                        string[] s = value.Split(',');
                        if(s.Length == 4) {
                            float x = float.Parse(s[0]);
                            float y = float.Parse(s[1]);
                            float z = float.Parse(s[2]);
                            float a = float.Parse(s[3]);
                            ICEscapesManager.Instance.setIceScapesOrigin(x, y, z, a);
                        }
                    }
#endif
                } else if(key.Equals(SOLID_COLOR)) {
#if !(GEISHA)
                    SetColorFromString(ref solidColor, value);
#endif
                } else if(key.Equals(GRADIENT_COLOR_1)) {
#if !(GEISHA)
                    SetColorFromString(ref gradientColor1, value);
#endif
                } else if(key.Equals(GRADIENT_COLOR_2)) {
#if !(GEISHA)
                    SetColorFromString(ref gradientColor2, value);
#endif
                } else if(key.Equals(GRADIENT_COLOR_3)) {
#if !(GEISHA)
                    SetColorFromString(ref gradientColor3, value);
#endif
                } else if(key.Equals(PREDEF_CHOICE)) {
#if !(GEISHA)
                    string[] s = value.Split('|');
                    if(s.Length == 1) {
                        backgroundImageChoice = int.Parse(value);
                    } else {
                        backgroundImageChoice = int.Parse(s[0]);
                        totalBackgroundImageChoices = int.Parse(s[1]);
                        backgroundImageSpriteId = long.Parse(s[2]);
                        if(backgroundImageSpriteId != -1 && BackgroundControl.Instance != null) {
                            Instance.requestSprite(backgroundImageSpriteId, BackgroundControl.Instance, BackgroundControl.Instance.GetComponentInChildren<Image>());
                        }
                    }
#endif
                } else if(key.Equals(BACKGROUND_PAINT_TYPE)) {
#if !(GEISHA)
                    BackgroundPaintType b = (BackgroundPaintType)System.Enum.Parse(typeof(BackgroundPaintType), value);
                    RenderingManager.Instance.backgroundChoice = b;
                    updateBackgroundChoice(b, solidColor);
#endif
                } else if(key.Equals(ENVIRONMENT_SOUND)) {
#if !(GEISHA)
                    if(Settings.captureInGameMode) {
                        SoundManager.Instance.EnableSound = value.Equals("1");
                    }
#endif
                } else if(key.StartsWith(VIDEO_360_KEY_STRING) && VideoManager.Instance != null) {
                    long pid = 0;
                    string url = null;
                    float x = 0f;
                    float y = 0f;
                    float z = 0f;
                    float a = 0f;
                    string[] s = key.Split(':');
                    if(s.Length == 2) {
                        long.TryParse(s[1], out pid);
                    }

                    s = value.Split(';');
                    if(s.Length == 5) {
                        url = s[0];
                        float.TryParse(s[1], out x);
                        float.TryParse(s[2], out y);
                        float.TryParse(s[3], out z);
                        float.TryParse(s[4], out a);
                    }

                    if(VideoManager.Instance != null) {
                        Vector3 offset = getIceEntitiesRootObject().transform.position;
                        VideoManager.Instance.AddTrigger(pid, url, x + offset.x, z + offset.y, y + offset.z, a);
                    }
                    if(Entities.ContainsKey(pid)) {
                        Entities[pid].gameObject.SetActive(false);
                    }
                    hiddenEntities.Add(pid);
                } else if(key.Equals(STAGE_CONTROL)) {
                    if(value.Equals(STAGE_CONTROL_HOST)) {
                        Settings.stageChangeControl = Settings.StageChangeControl.Host;
                    } else {
                        Settings.stageChangeControl = Settings.StageChangeControl.All;
                    }
                } else if(key.StartsWith(GENERIC_COMMAND_STRING)) {
#if !(GEISHA)
                    string[] s = key.Split(':');
                    if(s.Length == 2 || s.Length == 3) {
                        string k = s[s.Length - 1];
                        addToInteractiveUpdateQueue(k, value, false);
                    }
#endif
                } else if(key.Equals(CAMERAFILTER_TINT)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.setHDRTint(value);
                    }
                } else if(key.Equals(CAMERAFILTER_BRIGHTNESS)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.setBrightness(value);
                    }
                } else if(key.Equals(CAMERAFILTER_CONTRAST)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.setContrast(value);
                    }
                } else if(key.Equals(CAMERAFILTER_SATURATION)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.setSaturation(value);
                    }
#if !(GEISHA)
                } else if(key.Equals(CAMERAFILTER_SHOWWARNING)) {
                    if(Settings.connectDirectlyToICE) {
                        DesktopUI.Instance.SetCameraFilterWarningVisibility(value);
                    }
#endif
                } else if(key.Equals(CAMERAFILTER_FILTERID)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.SetCameraFilter(value);
                    }
                } else if(key.Equals(UPDATE_WINDOW_RESOLUTION)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && ClientChooser.isWindowedClient() && value.Equals("720")
                                    && (Screen.width > 1280 || ClientChooser.getScreenHeightWithoutUI() > 720)) {
                        ApplicationStateManager.Instance.SetWindowSize(ApplicationStateManager.WindowSize.HD720);
                    }
#endif
                } else if(key.Equals(SHOW_PERFORMANCE_SUGGESTIONS)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && ClientChooser.isWindowedClient()) {
                        PerformanceOptionsUI.performanceTextType = PerformanceOptionsUI.PerformanceOptimizationsTextType.DoNotShowText;
                        SceneAnalyzer.showPerformanceOptimizationOptions = true;
                    }
#endif
                } else if(key.Equals(MEASURE_TOOL_STATE)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && ClientChooser.isWindowedClient() && bool.Parse(value) != MeasuringToolManager.Instance.isEngaged()) {
                        MeasuringToolManager.Instance.clickMeasureToolButton(MeasuringToolManager.Instance.defaultMeasureToolAction, updateMeasureToolToggle, true);
                    }
#endif
                } else if(key.Equals(VIDEO_CARDS)) {
                    if(Settings.connectDirectlyToICE) {
                        Settings.videoCards = value;
                        ClientChooser.informUserAboutIntelProblems();
                    }
#if !(GEISHA)
                } else if(key.Equals(MENU_STRING)) {
                    if(Settings.connectDirectlyToICE && DesktopUI.Instance != null) {
                        DesktopUI.Instance.buildMenus(value, MenuStyle.Menus);
                    }
                } else if(key.Equals(MENU_LARGE_BAR_STRING)) {
                    if(Settings.connectDirectlyToICE && DesktopUI.Instance != null) {
                        DesktopUI.Instance.buildMenus(value, MenuStyle.MenuBarLarge);
                    }
                } else if(key.Equals(MENU_SMALL_BAR_STRING)) {
                    if(Settings.connectDirectlyToICE && DesktopUI.Instance != null) {
                        DesktopUI.Instance.buildMenus(value, MenuStyle.MenuBarSmall);
                    }
                } else if(key.Equals(MENU_FLOATING_STRING)) {
                    if(Settings.connectDirectlyToICE && DesktopUI.Instance != null) {
                        DesktopUI.Instance.buildMenus(value, MenuStyle.MenuFloating);
                    }
                } else if(key.Equals(UPDATE_MENU_ITEM)) {
                    if(Settings.connectDirectlyToICE && DesktopUI.Instance != null) {
                        DesktopUI.Instance.updateMenuItem(value);
                    }
#endif
                } else if(key.Equals(START_3D_MOUSE_STRING)) {
                    if(Settings.connectDirectlyToICE) {
                        FlyAround c = ClientChooser.getMainCamera().GetComponent<FlyAround>();
                        if(c != null) {
                            c.enabled = true;
                            c.Restart3DMouse();
                        }
                    }
                } else if(key.Equals(ROTATE_AROUND_SELECTED_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && MoveCamera.Instance != null) {
                        MoveCamera.Instance.RotatingAroundEntity = !MoveCamera.Instance.RotatingAroundEntity;
                    }
#endif
                } else if(key.Equals(LEVEL_ON_SELECTED_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && FloatingHUDUIActions.Instance != null) {
                        FloatingHUDUIActions.Instance.LevelButtonClicked();
                    }
#endif
                } else if(key.Equals(LEVEL_VIEW_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && MoveCamera.Instance != null) {
                        MoveCamera.Instance.LevelView();
                    }
#endif
                } else if(key.Equals(RESET_VIEW_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && MoveCamera.Instance != null) {
                        MoveCamera.Instance.ResetView(true);
                    }
#endif
                } else if(key.Equals(OVERHEAD_VIEW_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && MoveCamera.Instance != null) {
                        MoveCamera.Instance.OverheadView();
                    }
#endif
                } else if(key.Equals(TOGGLE_CAMERA_CONTROLS)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE && ClientChooser.isWindowedClient() && CameraControlUIActions.Instance != null) {
                        CameraControlUIActions.Instance.SetVisibility(bool.Parse(value));
                    }
#endif
                } else if(key.Equals(TOGGLE_WIREFRAME)) {
                    if(!Settings.connectDirectlyToICE) {
                        return;
                    }

                    ToggleWireframe();
                } else if(key.Equals(PLAY_BACKGROUND_MUSIC)) {
                    if(SoundManager.Instance != null) {
                        SoundManager.Instance.PlayBackgroundMusic();
                    }
                } else if(key.Equals(PAUSE_BACKGROUND_MUSIC)) {
                    if(SoundManager.Instance != null) {
                        SoundManager.Instance.PauseBackgroundMusic();
                    }
                } else if(key.Equals(STOP_BACKGROUND_MUSIC)) {
                    if(SoundManager.Instance != null) {
                        SoundManager.Instance.StopBackgroundMusic();
                    }
                } else if(key.Equals(CAPTURE_BOOKMARK_STRING)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE) {
                        string bookmarkUrl = null;
                        string[] d = value.Split('=');
                        if(d.Length == 2) {
                            bookmarkUrl = d[1];
                        }
                        AldeVan.CameraControl.SendCameraPositionToCaptureBookmarkScene(bookmarkUrl);
                    }
#endif
                } else if(key.Equals(USER_CONFIG_QUALITY_LEVEL)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.setQualityLevel(value);
                    }
#endif
                } else if(key.Equals(USER_CONFIG_ENABLE_SHADOWS)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.setShadowsOn(bool.Parse(value));
                    }
#endif
                } else if(key.Equals(USER_CONFIG_SHARPEN)) {
#if !(GEISHA)
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.SetSharpen(value);
                    }
#endif
                } else if(key.Equals(USER_CONFIG_ENHANCE_TILE_REVEALS)) {
                    if(Settings.connectDirectlyToICE) {
                        UpdateTileReveals(value);
                    }
                } else if(key.Equals(USER_CONFIG_REFLECTIONS)) {
                    if(Settings.connectDirectlyToICE) {
                        RenderingManager.Instance.setReflectionsEnabled(bool.Parse(value));
                    }
                } else if(key.Equals(USER_CONFIG_DRAW_EXTRA_NODES)) {
                    RenderingManager.Instance.showBoundingCubes = bool.Parse(value);
                } else if(key.Equals(USER_CONFIG_PERFORMANCE_MODE)) {
                    if(Settings.connectDirectlyToICE) {
                        Debug.Log("Direct Connection: Performance Preset set to " + value);
                        RenderingManager.Instance.performanceMode = value;
#if !(GEISHA)
                        PerformanceOptionsUI.updatePresetHighlight();
#endif
                    }
                } else if(key.Equals(USER_CONFIG_REFLECTIONS_VS_AA)) {
#if !(NO_GOOGLEVR) && !(GEISHA)
                    if(Settings.connectDirectlyToICE && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D) {
                        if(value.Equals("Better Reflections")) {
                            favorReflections = true;
                            ClientChooser.getMainCamera().GetComponent<Camera>().renderingPath = RenderingPath.DeferredShading;
                            MaxNumberOfLightsWithShadows = 39;
                            updateLightsWithShadows = true;
                        } else {
                            favorReflections = false;
                            ClientChooser.getMainCamera().GetComponent<Camera>().renderingPath = RenderingPath.Forward;
                            MaxNumberOfLightsWithShadows = 8;
                            updateLightsWithShadows = true;
                        }

                        PostProcessLayer postProcessingLayer = ClientChooser.getMainCamera().GetComponent<PostProcessLayer>();
                        applyAAMethod(postProcessingLayer);
                    }
#endif
                } else if(key.Equals(FLOOR_REFLECTIVITY)) {
                } else if(key.Equals(AMBIENT_LIGHT)) {
                    RenderingManager.Instance.updateAmbientLighting(float.Parse(value));
                } else if(Settings.connectDirectlyToICE && key.Equals(ICE_PROCESS_ID)) {
                    int id;
                    if(int.TryParse(value, out id)) {
                        ExecuteMenuCommandInvoker c = (ExecuteMenuCommandInvoker)(ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker)));
                        ICEProcessID = id;
                        c.SetICEprocessID(id);
                    } else {
                        Debug.Log("ERROR: Got an ICEprocessID command, but the value was missing or malformed: " + value);
                    }
                } else if(key.Equals(SCENEGRAPH_TRANSFER_BEGIN)) {
                } else if(key.Equals(RECORD_MESSAGE_TIMING_STATS)) {
                    recordMessageTimingStatistics = value.Equals("true");
                    messageTimingStatistics.Clear();
                }
            }
        }

        public void ToggleWireframe() {
            wireframe = !wireframe;

            foreach(Renderer r in getIceEntitiesRootObject().GetComponentsInChildren<Renderer>()) {
                if(r.GetComponent<MeshComponent>() != null) {
                    if(wireframe) {
                        Material[] mats = new Material[r.sharedMaterials.Length];
                        for(int i = 0; i < r.sharedMaterials.Length; i++) {
                            Material curMat = r.sharedMaterials[i];
                            Material wireMat = GetOrCreateWireframeMaterial(curMat, GetMaterialDictionaryFromIndex(i));
                            mats[i] = wireMat;
                        }
                        r.sharedMaterials = mats;
                    } else {
                        RenderingManager.Instance.restoreMaterial(r);
                    }
                }
            }
        }

        private Dictionary<string, Material> GetMaterialDictionaryFromIndex(int i) {
            if(i == 0) {
                return Materials;
            } else {
                return SecondMaterials;
            }
        }

        private Material GetOrCreateWireframeMaterial(Material material, Dictionary<string, Material> materials) {
            var tex = material.GetTexture("_MainTex");
            string key;
            if(tex != null) {
                key = $"Wireframe_{tex.GetHashCode()}";
            } else {
                key = "Wireframe_";
            }

            Material m;
            if(Materials.ContainsKey(key)) {
                m = Materials[key];
            } else {
                m = new Material(WireFrameMaterial);
                Materials[key] = m;
                m.mainTexture = tex;
            }
            return m;
        }

        private void updateMeasureToolToggle(object[] parameters) {
            if(ConnectionManager.Instance.State == ConnectionState.CONNECTED) {
                ExecuteMenuCommandInvoker emc = (ExecuteMenuCommandInvoker)(ConnectionManager.Instance.getCommand(typeof(ExecuteMenuCommandInvoker)));
                if(emc != null)
                    emc.sendCommand("UpdateMeasureToolToggle;" + ((bool)parameters[0]).ToString());
            }
        }

        internal void updateIceScapesDependencies() {
            RenderingManager.Instance.updateAmbientLighting();
            updateSunVisibility();

            EmptyWorld.Instance.updateBackdropVisibility();
            if(UserInteractionManager.Instance.infiniteGrid != null) {
                UserInteractionManager.Instance.infiniteGrid.updateGridVisibility();
            }
            RenderingManager.updateShadows();
        }

        private void UpdateTileReveals(string value) {
            Settings.EnhanceTileReveals = !value.Equals("false");
            foreach(var k in Materials.Keys) {
                if(k.EndsWith("_Tile")) {
                    Materials[k].SetFloat("_OutlineEffectOn", Settings.EnhanceTileReveals ? 1 : 0);
                }
            }
        }

        internal void updateBackgroundChoice(BackgroundPaintType backgroundChoice, Color solidColor) {
            CTAA_PC ctaa = null;
            List<Camera> cameras = ClientChooser.getMainCameras();
            if(BackgroundControl.Instance != null) {
                BackgroundControl.Instance.gameObject.SetActive(false);
            }
            if(backgroundChoice == BackgroundPaintType.SUN_SKY && (!iceScapesAllowedFromIce || ((!Settings.connectDirectlyToICE && !iceScapesAllowedForIxvoVo) || ClientChooser.isWindowedARClient() || ClientChooser.isMobileHMD()))) {
                backgroundChoice = BackgroundPaintType.IMAGE;
                RenderingManager.Instance.backgroundChoice = backgroundChoice;
            }
            switch(backgroundChoice) {
                case BackgroundPaintType.SOLID_COLOR:
                case BackgroundPaintType.GRADIENT:
                case BackgroundPaintType.IMAGE:
                    if(EnviroSkyMgr.instance != null) {
                        EnviroSkyMgr.instance.DeactivateHDInstance();
                    }

                    if(ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D) {
                        PostProcessLayer postProcessingLayer = ClientChooser.getMainCamera().GetComponent<PostProcessLayer>();
                        applyAAMethod(postProcessingLayer);

                        ctaa = ClientChooser.getMainCamera().GetComponent<CTAA_PC>();
                        ctaa.CTAA_Enabled = true;
                    }

                    RenderSettings.fog = false;

                    if(backgroundChoice == BackgroundPaintType.SOLID_COLOR) {
                        foreach(Camera c in cameras) {
                            c.clearFlags = CameraClearFlags.SolidColor;
                            c.backgroundColor = solidColor;
                        }
                        if(ClientChooser.GetClientType() == ClientChooser.ClientType.WMR) {
                            RenderSettings.ambientMode = AmbientMode.Trilight;
                            RenderSettings.ambientSkyColor = new Color(0.6960965f, 0.6960965f, 0.7573529f) * 2;
                            RenderSettings.ambientEquatorColor = new Color(0.5f, 0.4826203f, 0.4705882f) * 2;
                            RenderSettings.ambientGroundColor = new Color(0.2205882f, 0.213019f, 0.1978806f);
                        } else {
                            RenderingManager.Instance.updateAmbientLighting();
                            RenderSettings.ambientMode = AmbientMode.Flat;
                        }
                    } else if(backgroundChoice == BackgroundPaintType.GRADIENT) {
                        foreach(Camera c in cameras) {
                            c.clearFlags = CameraClearFlags.Skybox;
                        }
                        RenderSettings.skybox = EnvironmentManager.Instance.GradientSkyBox;
                        RenderSettings.skybox.SetColor("_Color1", gradientColor1);
                        RenderSettings.skybox.SetColor("_Color2", gradientColor2);
                        RenderSettings.skybox.SetColor("_Color3", gradientColor3);
                        RenderingManager.Instance.updateAmbientLighting();
                        RenderSettings.ambientMode = AmbientMode.Skybox;
                    } else if(backgroundChoice == BackgroundPaintType.IMAGE) {
                        if(backgroundImageChoice < totalBackgroundImageChoices - 1) {
                            foreach(Camera c in cameras) {
                                c.clearFlags = CameraClearFlags.Skybox;
                            }
                            RenderSettings.skybox = EnvironmentManager.Instance.ImageSkyBox[backgroundImageChoice % EnvironmentManager.Instance.ImageSkyBox.Length];
                        } else {
                            if(BackgroundControl.Instance != null) {
                                BackgroundControl.Instance.gameObject.SetActive(true);
                            }
                        }
                        RenderingManager.Instance.updateAmbientLighting();
                        RenderSettings.ambientMode = AmbientMode.Skybox;
                    }
                    break;
                case BackgroundPaintType.SUN_SKY:
                    if(EnviroSkyMgr.instance != null) {
                        EnviroSkyMgr.instance.ActivateHDInstance();
                    }

                    ctaa = ClientChooser.getMainCamera().GetComponent<CTAA_PC>();
                    if(ctaa != null) {
                        ctaa.enabled = false;
                        ctaa.enabled = true;
                    }

                    RenderSettings.fog = true;
                    SoundManager.Instance.resetSound();
                    ICEscapesManager.Instance.updateIceScapesAmbientVolume();
                    updateWeatherBasedOnCurrentChoice();
                    break;
            }


            SunPosition.Instance.updateBackdropLights();
        }

        internal void updateSunVisibility() {
#if !(GEISHA)
            Instance.updateNodeParameter((int)NodeType.Sun, (int)LightParameters.ENABLED, sunVisible ? 1 : 0, null, null);
#endif
        }

        internal void updateAllFloorMaterialsForRevealStatus() {
        }

        private void SetColorFromString(ref Color color, string value) {
            string[] v = value.Split(',');
            if(v.Length == 3) {
                color.r = float.Parse(v[0]);
                color.g = float.Parse(v[1]);
                color.b = float.Parse(v[2]);
            }
        }
    }
}
