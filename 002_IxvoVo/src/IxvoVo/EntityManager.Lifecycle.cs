using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using System.Linq;
using IxvoVo.Multiplayer;
using UnityEngine.UI;
using System.Diagnostics;
using Assets.IxvoVo.Scripts.Camera;
using VRTK;
using IxvoVo;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using UnityEngine.Video;
using Assets.IxvoVo.Scripts.Multiplayer;
using Assets.IxvoVo.Scripts.Messaging.Command;
using UnigineApp.Messaging.Command.Invoker;
using System.Globalization;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        private void HandleMotionLightEvent(InteractiveObject interactiveObject, bool turnLightOn) {
            if (interactiveObject.applyActionTo != null) {
                Light light = interactiveObject.applyActionTo.GetComponent<Light>();
                if (light != null) {
                    light.enabled = turnLightOn;
                }
            }
        }

        private void HandleArticulatingPassThroughAction(InteractiveObject interactiveObject, bool triggerEnabled = true) {
            float articulationAmount = 30f;
            if (!interactiveObject.rightClicked) {
                articulationAmount = -articulationAmount;
            }
            interactiveObject.extraAction = ";articulating diff=" + interactiveObject.index + "," + articulationAmount;
            HandlePassThroughAction(interactiveObject, triggerEnabled);
            interactiveObject.extraAction = "";
        }

        internal void HandlePassThroughAction(InteractiveObject interactiveObject, bool triggerEnabled = true) {
            GameObject gameObject = interactiveObject.applyActionTo;
            if (gameObject == null) {
                gameObject = interactiveObject.interactive.gameObject;
            }

            EntityComponent topLevelEntity = null;

            while (topLevelEntity == null && gameObject != null) {
                if (gameObject.GetComponent<EntityComponent>() == null) {
                    gameObject = gameObject.transform.parent != null ? gameObject.transform.parent.gameObject : null;
                }
                else {
                    topLevelEntity = gameObject.GetComponent<EntityComponent>();
                }
            }

            if (topLevelEntity != null) {
                GenericCommandInvoker gci = (GenericCommandInvoker)ConnectionManager.Instance.getCommand(typeof(GenericCommandInvoker));
                gci.sendCommand(topLevelEntity.Id, interactiveObject.command, interactiveObject.action + (interactiveObject.extraAction != null ? interactiveObject.extraAction : ""));

                if (interactiveObject.groupId != -1) {
                    lock (InteractiveObject.groups) {
                        if (InteractiveObject.groups.ContainsKey(interactiveObject.groupId)) {
                            List<long> toRemove = new List<long>();
                            Dictionary<long, long> groupEntities = InteractiveObject.groups[interactiveObject.groupId];

                            foreach (long entityId in groupEntities.Keys) {
                                EntityComponent entityComponent = null;
                                lock(Entities) {
                                    if (Entities.ContainsKey(entityId)) {
                                        entityComponent = Entities[entityId];
                                    }
                                }
                                if (entityComponent != null) {
                                    InteractiveObjectBehavior iob = entityComponent.GetComponentInChildren<InteractiveObjectBehavior>();
                                    if (iob != null) {
                                        if (iob.interactiveObject.groupId == interactiveObject.groupId) {
                                            gci.sendCommand(entityId, iob.interactiveObject.command, iob.interactiveObject.action + (iob.interactiveObject.extraAction != null ? iob.interactiveObject.extraAction : ""));
                                        } else {
                                            toRemove.Add(entityId);
                                        }
                                    }
                                }
                            }

                            foreach (long unregisterEntityId in toRemove) {
                                groupEntities.Remove(unregisterEntityId);
                            }
                        }
                    }
                }
            }
        }

        private void updateVideoPlaybackState(long id, bool restartVideo = false) {
            lock (Entities) {
                if (Entities.ContainsKey(id)) {
                    VideoPlaybackState playbackState = videoPlaybackStates[id];
                    VideoPlayer videoPlayer = Entities[id].GetComponentInChildren<VideoPlayer>();
                    switch (playbackState) {
                        case VideoPlaybackState.Paused:
                            videoPlayer.Pause();
                            break;
                        case VideoPlaybackState.Running:
                            videoPlayer.Play();
                            break;
                        case VideoPlaybackState.Stopped:
                            videoPlayer.Stop();
                            break;
                    }
                    if (restartVideo) {
                        videoPlayer.time = 0d;
                    }
                }
            }
        }

        internal void updateYardstickFromServer(string name, Vector3 pos1, Vector3 pos2) {
            lock (yardsticks) {
                if (yardsticks.ContainsKey(name)) {
                    yardsticks.Remove(name);
                }
                yardsticks.Add(name, new Yardstick(name, pos1, pos2));
            }
        }

        internal void updateGenericDataFromServer(string key, string value) {
            lock (genericDataFromServer) {
                if (genericDataFromServer.ContainsKey(key)) {
                    genericDataFromServer.Remove(key);
                }
                genericDataFromServer.Add(key, value);
                if (key.Equals("CENTER_REPOSITION," + Settings.getTrackingAreaHash())) {
                    Calibration.setCenterRepositioningData();
                }
            }
        }

        public static void updateGenericServerDataFromClient(string key, string value) {
            UpdateGenericServerDataCommandInvoker ugsdci = (UpdateGenericServerDataCommandInvoker)ConnectionManager.Instance.getCommand(typeof(UpdateGenericServerDataCommandInvoker));
            ugsdci.updateGenericServerData(key, value);
        }

        public Vector3 getCenterOfGeometry() {
            Vector3 centerOfGeometry = Vector3.zero;
            lock (genericDataFromICE) {
                if (genericDataFromICE.ContainsKey("COG")) {
                    string cogValue = genericDataFromICE["COG"];
                    UnityEngine.Debug.Log("Found COG = " + cogValue);
                    string[] coordinates = cogValue.Split(new char[] { ',' });
                    if (coordinates.Length == 3) {
                        float x = float.Parse(coordinates[0], CultureInfo.InvariantCulture);
                        float y = float.Parse(coordinates[1], CultureInfo.InvariantCulture);
                        float z = float.Parse(coordinates[2], CultureInfo.InvariantCulture);
                        centerOfGeometry = new Vector3(x, z, y);
                    }
                }
            }
            return centerOfGeometry;
        }

        public static EntityManager Instance { get; private set; }

        public Dictionary<string, IceLayer> Layers { get; internal set; }
        public Dictionary<long, EntityComponent> Entities { get; internal set; }

        public Dictionary<long, EntityManager.MeshAndScale> Meshes { get; internal set; }
        public Dictionary<long, EntityManager.MeshAndScale> NegativeMeshes { get; internal set; }
        public Dictionary<long, Texture2D> Textures { get; internal set; }
        public Dictionary<long, long> TexturesToConvertToAlpha { get; internal set; }
        public Dictionary<long, Sprite> Sprites { get; internal set; }
        public Dictionary<string, Material> Materials { get; internal set; }
        public Dictionary<string, Material> TranslucentMaterials { get; internal set; }
        public Dictionary<string, Material> SecondMaterials { get; internal set; }

        public Dictionary<long, IceLight> Lights { get; internal set; }
#if UNITY_2017_1_OR_NEWER
        public Dictionary<long, IceLight> LightsWithShadows { get; internal set; }
        public Dictionary<long, IceLight> GridLights { get; internal set; }
        private Dictionary<long, IceLight> lastLightsWithShadows { get; set; }
#endif

        public Dictionary<long, IceLight> AnimatingLights { get; internal set; }

        public Dictionary<long, GameObject> WorldCalibrationMarkers { get; internal set; }

        public Dictionary<string, string> genericDataFromICE { get; internal set; }
        public Dictionary<string, Yardstick> yardsticks { get; internal set; }
        public Dictionary<string, string> genericDataFromServer { get; internal set; }

        public Dictionary<long, ReflectionProbe> reflectionProbes { get; internal set; }

        public VRDestination getVRDestination(long key) {
            lock(vrDestinations) {
                if(vrDestinations.ContainsKey(key)) {
                    return vrDestinations[key];
                }
            }
            return null;
        }
        public List<VRDestination> getVRDestinationList() {
            List<VRDestination> list = new List<VRDestination>();
            lock (vrDestinations) {
                foreach (VRDestination vrd in vrDestinations.Values) {
                    list.Add(vrd);
                }
            }

            return list;
        }

        public int getVRDestinationsCount() {
            return vrDestinations.Count;
        }

        public Material getMaterial(string key) {
            return Materials[key];
        }
        public Material getTranslucentMaterial(string key) {
            return TranslucentMaterials[key];
        }
        public Vector3 WorldMin { get { return worldMin; } }
        public Vector3 WorldMax { get { return worldMax; } }

        void Awake() {
            UnityEngine.Debug.Log(gameObject.name + " Awake 1 of 2");
            publicAwake();
            UnityEngine.Debug.Log(gameObject.name + " Awake 2 of 2");
        }

        public void publicAwake() {
            Instance = this;
            if (Settings.captureInGameMode) {
                initializeMaps();
            }

            worldMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
            worldMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);

            RegisterProcessors();
        }

        private void RegisterProcessors() {
            EntityMeshDataProcessors[MeshConstants.DEFAULT_DATA_PROCESSOR] = new DefaultEntityMeshDataProcessor();
            EntityMeshDataProcessors["BasicFloor3DPainter"] = new BasicFloor3DPainterEntityMeshDataProcessor();
            EntityMeshDataProcessors["ELNEMEXTile"] = new TileEntityMeshDataProcessor();

            EntityProcessors["Default"] = new DefaultEntityProcessor();
            EntityProcessors["LineProcessor"] = new LineEntityProcessor();
            EntityProcessors["DefaultLayerOnMeshProcessor"] = new DefaultLayerOnMeshEntityProcessor();
            EntityProcessors["ELNEMEXTile"] = new TileEntityProcessor();
        }

        public void Start() {
            ReceivedMeshes = false;
            if (ClientChooser.getMainCamera() != null) { 
                lastFrameCameraPosition = ClientChooser.getMainCamera().transform.position;
            }
            zoomToAction = new AldeVan.ZoomToEntityAction();

            if (showDebugInfo() && floatingDebugText == null) {
                var floatingDebug = Instantiate(Resources.Load("FloatingDebugCanvas", typeof(GameObject))) as GameObject;
                floatingDebugText = floatingDebug.GetComponentInChildren<Text>();
            }

            lightCellRoot = new QuadTreeCell(null, new Vector2(-500f, -500f), new Vector2(LIGHT_GRID_DIMENSION, LIGHT_GRID_DIMENSION), 0, 0);
        }
        internal static bool showDebugInfo() {
            return false;
        }
        public void initializeMaps() {
            Layers = new Dictionary<string, IceLayer>();
            Entities = new Dictionary<long, EntityComponent>();
            CachedEntityDraggableData = new Dictionary<long, CachedEntityDraggableData>();
            Meshes = new Dictionary<long, EntityManager.MeshAndScale>();
            NegativeMeshes = new Dictionary<long, EntityManager.MeshAndScale>();
            Textures = new Dictionary<long, Texture2D>();
            TexturesToConvertToAlpha = new Dictionary<long, long>();
            Sprites = new Dictionary<long, Sprite>();
            Materials = new Dictionary<string, Material>();
            TranslucentMaterials = new Dictionary<string, Material>();
            SecondMaterials = new Dictionary<string, Material>();
            Lights = new Dictionary<long, IceLight>();
#if UNITY_2017_1_OR_NEWER
            GridLights = new Dictionary<long, IceLight>();
            LightsWithShadows = new Dictionary<long, IceLight>();
            lastLightsWithShadows = new Dictionary<long, IceLight>();
#endif
            AnimatingLights = new Dictionary<long, IceLight>();
            mParentEntities = new Dictionary<long, IceEntityGroup>();
            transformsToUpdate = new List<TransformUpdateInfo>();
            WorldCalibrationMarkers = new Dictionary<long, GameObject>();
            vrDestinations = new Dictionary<long, VRDestination>();
            genericDataFromICE = new Dictionary<string, string>();
            yardsticks = new Dictionary<string, Yardstick>();
            genericDataFromServer = new Dictionary<string, string>();
            reflectionProbes = new Dictionary<long, ReflectionProbe>();
        }

        void Update() {
            if (recordMessageTimingStatistics && EntityLoadedThisFrame) {
                messageTimingStatistics.Add("New Frame");
            }

            if (tryToLoadLevel != null && ICEscapesManager.Instance.loadLevel(tryToLoadLevel, tryToLoadLevel)) {
                tryToLoadLevel = null;
            }

            GameObject mainCamera = ClientChooser.getMainCamera();
            float velocity = 0f;
            Vector3 currentCameraPosition = lastFrameCameraPosition;
            if (mainCamera != null) {
                currentCameraPosition = mainCamera.transform.position;
                velocity = Vector3.Distance(currentCameraPosition, lastFrameCameraPosition);
            }
            velocitySamples[velocityIndex] = velocity / Time.deltaTime;
            velocityIndex = ++velocityIndex % velocitySamples.Length;

            CameraVelocity = 0f;
            float minVelocity = float.PositiveInfinity;
            float maxVelocity = -1f;
            for (var velocityInspected = 0; velocityInspected < velocitySamples.Length; ++velocityInspected) {
                CameraVelocity += velocitySamples[velocityInspected];
                minVelocity = Mathf.Min(minVelocity, velocitySamples[velocityInspected]);
                maxVelocity = Mathf.Max(maxVelocity, velocitySamples[velocityInspected]);
            }

            if (!float.IsInfinity(minVelocity)) {
                CameraVelocity -= minVelocity;
            }
            if (maxVelocity != -1f) {
                CameraVelocity -= maxVelocity;
            }
            CameraVelocity /= (velocitySamples.Length - 2);

            float velocityDecay = 0.175f * Time.deltaTime;
            ChaperoneCameraVelocity = Mathf.Min(ChaperoneListener.maxVelocityPerSecond + 0.35f, Mathf.Max(CameraVelocity, ChaperoneCameraVelocity - velocityDecay));

            lastFrameCameraPosition = currentCameraPosition;

            consumeUpdateInteractiveObjects();

#if UNITY_2017_1_OR_NEWER
            if (RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.REVEAL) {
                if (LightsWithShadows.Count < MaxNumberOfLightsWithShadows) {
                    if (updateLightsWithShadows) {
                        updateLightsWithShadows = false;
                        lock (Lights)
                        {
                            foreach (IceLight iceLight in LightsWithShadows.Values)
                            {
                                if (iceLight.light != null)
                                {
                                    iceLight.light.shadows = LightShadows.Soft;
                                    iceLight.light.enabled = true;
                                    if (ClientChooser.isWindowedClient())
                                    {
                                        iceLight.light.renderMode = LightRenderMode.ForcePixel;
                                    }
                                    else
                                    {
                                        iceLight.light.renderMode = LightRenderMode.ForceVertex;
                                    }
                                }
                                if (!lastLightsWithShadows.ContainsKey(iceLight.id))
                                {
                                    lastLightsWithShadows.Add(iceLight.id, iceLight);
                                }
                            }
                        }
                    }
                }
                else {
                    if (Vector3.Distance(currentCameraPosition, lastCameraPosition) > 2f || updateLightsWithShadows) {
                        updateLightsWithShadows = false;
                        lastCameraPosition = currentCameraPosition;
                        GameObject iceScapeOrigin = ICEscapesManager.Instance.getIceScapesOriginObject();
                        Vector3 shadowFocusPoint = iceScapeOrigin.transform.InverseTransformPoint(currentCameraPosition) + iceScapeOrigin.transform.InverseTransformDirection(mainCamera.transform.forward) * 2f;
                        foreach (IceLight iceLight in lastLightsWithShadows.Values) {
                            if (iceLight.light != null) {
                                iceLight.light.shadows = LightShadows.None;
                                if (ClientChooser.isWindowedClient() && !ClientChooser.intelWarning)
                                {
                                    iceLight.light.renderMode = LightRenderMode.ForcePixel;
                                }
                                else
                                {
                                    iceLight.light.renderMode = LightRenderMode.ForceVertex;
                                }
                                iceLight.light.enabled = true;
                            }
                        }
                        lastLightsWithShadows.Clear();
                        lightCellRoot.updateShadowsOnLights(closestLightsList, MaxNumberOfLightsWithShadows, shadowFocusPoint);
                        int count = 0;
                        foreach (IceLight iceLight in closestLightsList) {
                            if (count >= MaxNumberOfLightsWithShadows) {
                                break;
                            }
                            iceLight.light.shadows = LightShadows.Soft;
                            if (ClientChooser.isWindowedClient())
                            {
                                iceLight.light.renderMode = LightRenderMode.ForcePixel;
                            }
                            else if (count < MaxNumberOfLightsWithShadows / 2)
                            {
                                iceLight.light.renderMode = LightRenderMode.ForcePixel;
                            }
                            else
                            {
                                iceLight.light.renderMode = LightRenderMode.ForceVertex;
                            }
                            iceLight.light.enabled = true;
                            lastLightsWithShadows.Add(iceLight.id, iceLight);
                            count++;
                        }
                        closestLightsList.Clear();
                    }
                }
            }
#endif

            lock (InteractiveObjectRegistry.interactiveObjects)
            {
                foreach (InteractiveObject iO in InteractiveObjectRegistry.interactiveObjects.Values)
                {
                    if (iO.interactive != null && iO.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HeadTouchesColliderToExecute))
                    {
                        BoxCollider collider = iO.interactive.GetComponent<BoxCollider>();
                        if (collider.bounds.Contains(currentCameraPosition))
                        {
                            HandleMotionLightEvent(iO, true);
                        }
                        else
                        {
                            HandleMotionLightEvent(iO, false);
                        }
                    }
                }
            }

            // pulling on both grips moves the closest group
            if (ControllerManager != null && ControllerManager.isActiveAndEnabled)
            {
                VRTK_ControllerEvents leftControllerEvents = ControllerManager.left.GetComponent<VRTK_ControllerEvents>();
                VRTK_ControllerEvents rightControllerEvents = ControllerManager.right.GetComponent<VRTK_ControllerEvents>();
                if (leftControllerEvents.gripPressed && rightControllerEvents.gripPressed && !mBothGripsPressed)
                {
                    mPushStartPosition = (leftControllerEvents.transform.position + rightControllerEvents.transform.position) / 2;
                    mBothGripsPressed = true;
                    mCenterMarkerInstance = UnityEngine.Object.Instantiate(CenterMarkerPrefab);
                    mCenterMarkerInstance.transform.SetParent(getIceEntitiesRootObject().transform);
                    mCenterMarkerInstance.transform.position = mPushStartPosition;
                    //Find the closest parent entity
                    IceEntityGroup closestEntity = null;
                    float closestDistance = float.MaxValue;
                    foreach (IceEntityGroup entity in mParentEntities.Values)
                    {
                        float distance = entity.GetDistanceFrom(mPushStartPosition);
                        if (distance < closestDistance)
                        {
                            closestEntity = entity;
                            closestDistance = distance;
                        }
                    }
                    mSelectedGroup = closestEntity;
                    if (mSelectedGroup != null)
                    {
                        mSelectedGroup.SetHighlighted(true);
                    }
                }
                if (!leftControllerEvents.gripPressed || !rightControllerEvents.gripPressed)
                {
                    UnityEngine.Object.Destroy(mCenterMarkerInstance);
                    mBothGripsPressed = false;
                    if (mSelectedGroup != null)
                    {
                        mSelectedGroup.UpdatePosition();
                        mSelectedGroup.SetHighlighted(false);
                    }
                }
            }

            if (mDraggingAnEntity)
            {
                AvatarBodyParts draggerBodyParts = OptiTrackManager.Instance.getAvatarBodyPartsForPlayer(mAttachedAvatarId);
                if (draggerBodyParts != null)
                {
                    Vector3 newMiddle = (draggerBodyParts.LeftHand.transform.position + draggerBodyParts.RightHand.transform.position) / 2;
                    Vector3 positionDifference = newMiddle - mPushStartPosition;
                    positionDifference.y = 0;

                    if (mCenterMarkerInstance != null)
                    {
                        mCenterMarkerInstance.transform.position = newMiddle;
                    }

                    if (mSelectedGroup != null)
                    {
                        updateGroupTransform(mSelectedGroup.groupId, mSelectedGroup.originalPosition + positionDifference, mSelectedGroup.groupGameObject.transform.rotation);
                    }
                    if (mSelectedEntity != null)
                    {
                        updateGroupTransform(mSelectedEntity.Id, mStartingPosition + positionDifference, mSelectedEntity.gameObject.transform.rotation);
                    }
                }
            }
            else if (mBothGripsPressed)
            {
                Vector3 newMiddle = (ControllerManager.left.transform.position + ControllerManager.right.transform.position) / 2;
                Vector3 positionDifference = newMiddle - mPushStartPosition;
                positionDifference.y = 0;

                if (mCenterMarkerInstance != null)
                {
                    mCenterMarkerInstance.transform.position = newMiddle;
                }

                if (mSelectedGroup != null)
                {
                    updateGroupTransform(mSelectedGroup.groupId, mSelectedGroup.originalPosition + positionDifference, mSelectedGroup.groupGameObject.transform.rotation);
                }
                if (mSelectedEntity != null)
                {
                    updateGroupTransform(mSelectedEntity.Id, mStartingPosition + positionDifference, mSelectedEntity.gameObject.transform.rotation);
                }
            }

            for (int transformIndex = 0; transformIndex < transformsToUpdate.Count; transformIndex++)
            {
                TransformUpdateInfo transformInfo = transformsToUpdate[transformIndex];
                IceEntityGroup parentGroup = null;
                EntityComponent entityComponent = null;
                if (mParentEntities.TryGetValue(transformInfo.groupId, out parentGroup))
                {
                    parentGroup.groupGameObject.transform.SetPositionAndRotation(transformInfo.position, transformInfo.rotation);
                }
                else if (Entities.TryGetValue(transformInfo.groupId, out entityComponent))
                {
                    entityComponent.gameObject.transform.SetPositionAndRotation(transformInfo.position, transformInfo.rotation);
                }
            }
            transformsToUpdate.Clear();

            if (AnimatingLights.Count > 0) {
                lock (Lights) {
                    foreach (IceLight iceLight in AnimatingLights.Values) {
                        var intensity = (Mathf.Sin((Time.time * Mathf.PI * 2) * (1 / iceLight.pulsePeriod) + iceLight.randomStart) * .5f + .5f) * iceLight.maxIntensity;
                        if (iceLight.light != null) {
                            iceLight.light.intensity = intensity;
                        }
                        else {
                            for (int materialIndex = 0; materialIndex < iceLight.materials.Count; materialIndex++) {
                                Color temp = iceLight.albedos[materialIndex];
                                temp.r *= intensity;
                                temp.g *= intensity;
                                temp.b *= intensity;
                                iceLight.materials[materialIndex].SetColor("_EmissionColor", temp);
                            }
                        }
                    }
                }
            }

            ConsumeEntityDragPreviewData();

            if (firstStageReceived && changeStageAfterLoadNewFile && successfullyAddedOneMesh) {
                changeStageAfterLoadNewFile = false;
                VRDestination vrDestination = null;
                lock (vrDestinations) {
                    List<VRDestination> sortedVRDestinations = Calibration.getSortedVRDestinationList();
                    if (sortedVRDestinations.Count > 0) {
                        vrDestination = sortedVRDestinations[0];
                    }
                }
                if (vrDestination != null) {
                    Instance.goToStage(vrDestination);
                }
                else {
                    Calibration.Instance.setCalibrationState(Calibration.CalibrationState.CalibratingStagePose);
                }
            }

            mLastMousePosition = Input.mousePosition;
            ReleaseLockedDraggablesByTime();
            DestroyMarkedGameObjects();

            if (ClientChooser.isWindowedClient() && numReflectionProbesRendering > 0) {
                ApplicationUIState.displayInfo("Reflections processing in the background... ", .1f, true);
            }
        }

        private void DestroyMarkedGameObjects()
        {
            lock (Entities)
            {
                if (timeSinceLastMessage.IsRunning)
                {
                    if (timeSinceLastMessage.Elapsed.TotalSeconds > 10)
                    {
                        timeSinceLastMessage.Stop();
                        foreach (GameObject gameObjectToDestroy in gameObjectsToDestroy)
                        {
                            if (gameObjectToDestroy != null)
                            {
                                UnityEngine.Object.Destroy(gameObjectToDestroy);
                            }
                        }
                        gameObjectsToDestroy.Clear();
                    }
                }
            }
        }

        private void ReleaseLockedDraggablesByTime()
        {
            List<long> idsToRemoveFromList = new List<long>();
            lock (Entities)
            {
                lock (lockedDraggables)
                {
                    // release entities that are not actively dragged
                    foreach (long id in lockedDraggables.Keys)
                    {
                        if (Time.time - lockedDraggables[id] > 6)
                        {
                            idsToRemoveFromList.Add(id);
                            DraggableComponent currentDraggableComponent = Entities[id].GetComponent<DraggableComponent>();
                            if (currentDraggableComponent != null && currentDraggableComponent.IsLocked)
                            {
                                UnityEngine.Debug.Log("Dragging: Entity " + id + " lock released, timeout.");
                                currentDraggableComponent.IsLocked = false;
                            }
                        }
                    }
                    if (idsToRemoveFromList.Count == lockedDraggables.Count)
                    {
                        lockedDraggables.Clear();
                    }
                    else
                    {
                        foreach (long id in idsToRemoveFromList)
                        {
                            if (lockedDraggables.ContainsKey(id))
                            {
                                lockedDraggables.Remove(id);
                            }
                        }
                    }
                }
            }
        }

        private void ConsumeEntityDragPreviewData()
        {
            lock (entityDragPreviewData)
            {
                foreach (EntityDragDatum entityDragDatum in entityDragPreviewData)
                {
                    if (Entities.ContainsKey(entityDragDatum.entityId))
                    {
                        EntityComponent entityComponent = Entities[entityDragDatum.entityId];
                        DraggableComponent dragComponent = entityComponent.GetComponent<DraggableComponent>();
                        if (dragComponent != null)
                        {
                            entityComponent.gameObject.transform.position = entityDragDatum.position;
                            entityComponent.gameObject.transform.rotation = entityDragDatum.orientation;
                            if (!dragComponent.IsLocked)
                            {
                                UnityEngine.Debug.Log("Dragging: Entity " + entityDragDatum.entityId + " dragged by other user through flurry.  Locking");
                                dragComponent.IsLocked = true;
                                lock (lockedDraggables)
                                {
                                    lockedDraggables[entityDragDatum.entityId] = Time.time;
                                }
                            }
                        }
                    }

                }
                entityDragPreviewData.Clear();
            }
        }

        internal void goToNextStage(int dir, bool requestMoveAll = false) {
            if (Settings.connectDirectlyToICE || 
                Settings.stageChangeControl == Settings.StageChangeControl.All || 
                (Settings.stageChangeControl == Settings.StageChangeControl.Host && Settings.isHost)) {
                int nextIndex = 0;
                List<VRDestination> sortedDestinationList = Calibration.getSortedVRDestinationList();
                if (sortedDestinationList.Count > 0) {
                    for (int i = 0; i < sortedDestinationList.Count; i++) {
                        if (sortedDestinationList[i].uid == Instance.CurrentVRDestId) {
                            nextIndex = i + dir;
                            if (nextIndex >= sortedDestinationList.Count) {
                                nextIndex = 0;
                            }
                            if (nextIndex >= 0) {
                                break;
                            }
                            nextIndex = sortedDestinationList.Count - 1;
                            break;
                        }
                    }
                    VRDestination nextDest = sortedDestinationList[nextIndex];
                    goToStage(nextDest, requestMoveAll);
                }
            }
        }

        internal void goToStage(VRDestination destStage, bool requestMoveAll = false) {
            if (requestMoveAll && Settings.isHost) {
                RequestTransitionToCommandInvoker rtci = (RequestTransitionToCommandInvoker)ConnectionManager.Instance.getCommand(typeof(RequestTransitionToCommandInvoker));
                rtci.requestTransitionTo(destStage.uid);
                return;
            }
            Instance.startTransitionTo(destStage.uid, destStage.destinationType, destStage.eye.x, destStage.eye.y, destStage.eye.z,
                destStage.dir.x, destStage.dir.y, destStage.dir.z,
                destStage.floorHeight, null);
        }
    }
}
