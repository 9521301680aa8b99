/*
 * Manages the teardown and scene-transition side of the entity manager: it deletes single
 * entities, lights, probes and markers by id, wipes all cached scene state at once, and moves the
 * player between VR destinations. A transition is split across fade callbacks: startTransitionTo
 * records the destination in shared fields and sets transitioning, fadeOutActiveCamera fades the
 * eye cameras, notifyFadedOut repositions the stage and viewpoint objects while the screen is dark
 * and fades back in, and notifyFadedIn clears the flag. The stage, viewpoint and calibration
 * objects are created lazily and kept across scene loads. Texture helpers swap or assign textures
 * across the loaded entities and material tables.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using System.Collections;
using Material = UnityEngine.Material;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;
using AldeVan;
using Assets.IxvoVo.Scripts.Camera;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        /// <summary>
        /// Starts or ends a two-handed drag of a group by the given player's tracked avatar. With
        /// attach false it drops any drag: the selected group is asked to UpdatePosition before the
        /// reference is cleared. With attach true it does nothing while a drag is already running.
        /// </summary>
        public void AttachEntityToActiveAvatar(long groupId, long playerId, bool attach)
        {
            if (!attach)
            {
                mDraggingAnEntity = false;
                if (mSelectedGroup != null)
                {
                    mSelectedGroup.UpdatePosition();
                    mSelectedGroup = null;
                }
                mSelectedEntity = null;
            }
            else if (mDraggingAnEntity == false)
            {
                // The avatar id is stored even when no body parts are found, but the drag only
                // begins if the tracking system returns parts for that player.
                mAttachedAvatarId = playerId;
                var bodyParts = OptiTrackManager.Instance.getAvatarBodyPartsForPlayer(mAttachedAvatarId);
                if (bodyParts != null)
                {
                    mDraggingAnEntity = true;
                    // The push start point is the midpoint of the two hands, e.g. left (0,1,0) and
                    // right (2,1,0) give (1,1,0); later movement is measured from here.
                    mPushStartPosition = (bodyParts.LeftHand.transform.position + bodyParts.RightHand.transform.position) / 2;

                   // The first parent group whose groupId matches is selected; if none matches,
                   // mSelectedGroup keeps its previous value.
                   foreach (var group in mParentEntities.Values)
                    {
                        if (group.groupId == groupId)
                        {
                            mSelectedGroup = group;
                            break;
                        }
                    }

                    // The entity looked up here is the one whose own Id equals groupId, and its
                    // current world position is saved as the drag's starting position.
                    foreach(var entity in Entities.Values)
                    {
                        if(entity.Id == groupId)
                        {
                            mSelectedEntity = entity;
                            mStartingPosition = mSelectedEntity.transform.position;
                            break;
                        }
                    }
                }
            }
        }
		
		/// <summary>
		/// Removes whatever is registered under this id from every table it may appear in:
		/// entities, the light tables, reflection probes and calibration markers. Each table is
		/// checked under its own lock, so one id that is present in several tables is removed from
		/// all of them. An unknown id changes nothing except the final camera refresh.
		/// </summary>
		internal void destroyEntityOrLight(long id)
        {
            lock (Entities)
            {
                if (Entities.ContainsKey(id))
                {
                    var e = Entities[id];
                    if (e != null)
                    {
                        var group = e.ParentGroupId;
                        InteractiveObjectBehavior[] allBehaviors = null;
                        // clearEntity reassigns e and fills allBehaviors through its out
                        // parameters, so the code below works on the entity it returns.
                        clearEntity(out e, out allBehaviors, id);

                        e.gameObject.name += "__destroy__";

                        if (e.gameObject != null)
                        {
                            GameObject.Destroy(e.gameObject);
                        }

                        // Runs after Destroy has been requested; Unity destroys objects at the end
                        // of the frame, so e and its ParentGroupId and Id can still be read here.
                        RemoveEntityFromParent(e);

                        if (VideoManager.Instance != null)
                        {
                            VideoManager.Instance.EntityDestroyed(id);
                        }

                        // A selection outline for this entity is flagged and destroyed so that it
                        // does not outlive the entity.
                        if (selectedEntityShapes.ContainsKey(id))
                        {
                            selectedEntityShapes[id].markToDestroy = true;
                            DestroySelectedEntity(id);
                        }
                    }

                    // The key is removed even when the stored value was null, so a null entry does
                    // not stay in the table.
                    Entities.Remove(id);
                }
            }
            lock (Lights)
            {
                if (Lights.ContainsKey(id))
                {
                    Lights[id].light.gameObject.name += "__destroy__";
                    GameObject.Destroy(Lights[id].light.gameObject);
                    Lights.Remove(id);
                }

                if (GridLights.ContainsKey(id))
                {
                    GridLights.Remove(id);
                }

                if (LightsWithShadows.ContainsKey(id))
                {
                    // Shadowed lights are first taken off the grid and only then dropped from the
                    // table.
                    LightsWithShadows[id].removeFromGrid();
                    LightsWithShadows.Remove(id);
                }

                if (AnimatingLights.ContainsKey(id))
                {
                    AnimatingLights.Remove(id);
                }

                // uniformLights is only cleaned up on the WMR client type.
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR
                    && uniformLights.ContainsKey(id))
                {
                    uniformLights.Remove(id);
                }
            }
            lock (reflectionProbes)
            {
                destroyReflectionProbe(id);
            }

            // Listeners are notified while the marker is still in the table and alive; the name
            // suffix is added before GameObject.Destroy, which takes effect at the end of the
            // frame.
            lock (WorldCalibrationMarkers)
            {
                if (WorldCalibrationMarkers.ContainsKey(id))
                {
                    NotifyMarkerDestroyed(id, WorldCalibrationMarkers[id]);
                    var marker = WorldCalibrationMarkers[id];
                    marker.name += "__destroy__";
                    WorldCalibrationMarkers.Remove(id);
                    GameObject.Destroy(marker);
                }
            }

            // Requested after every removal, whether or not anything was found under the id.
            if (MoveCamera.Instance != null)
            {
                MoveCamera.Instance.ForceCTAARefresh();
            }
        }

        /// <summary>
        /// Tells the entity's parent group that one child is gone. When this leaves the group with
        /// zero children, the group is destroyed and removed. Its selection outline is also
        /// removed, but only when the parent id is not itself a live entity; otherwise the outline
        /// belongs to that entity and stays.
        /// </summary>
        private void RemoveEntityFromParent(EntityComponent entity)
        {
            var parentEntityId = entity.ParentGroupId;
            var id = entity.Id;

            if (mParentEntities.ContainsKey(parentEntityId))
            {
                mParentEntities[parentEntityId].ChildDestroyed(id);

                if (mParentEntities[parentEntityId].ChildCount == 0)
                {
                    mParentEntities[parentEntityId].Destroy();
                    mParentEntities.Remove(parentEntityId);

                    if (selectedEntityShapes.ContainsKey(parentEntityId) &&
                        !Entities.ContainsKey(parentEntityId))
                    {
                        selectedEntityShapes[parentEntityId].markToDestroy = true;
                        DestroySelectedEntity(parentEntityId);
                    }
                }
            }

        }

        /// <summary>
        /// Moves the safe-to-render time one second past the current Time.time; e.g. called at 12.5
        /// s it sets 13.5.
        /// </summary>
        public void SetUnsafeToRender()
        {
            SafeTimeToRender = Time.time + 1;
        }

        /// <summary>
        /// Walks children from the last index down to 0. GameObject.Destroy is deferred to the end
        /// of the frame, so childCount and the indices stay valid for the whole loop.
        /// </summary>
        public void DestroyChildren(GameObject go)
        {
            for (int i = go.transform.childCount - 1; i >= 0; --i)
            {
                GameObject.Destroy(go.transform.GetChild(i).gameObject);
            }
        }

        /// <summary>
        /// Wipes all scene content and cached state held by the manager. It first requests
        /// destruction of everything under the entity, light and reflection-probe root objects and
        /// the current scape. It then empties every lookup table under that table's own lock. Next
        /// it resets selection, avatar, video trigger, connection, memory-warning and
        /// scene-analyzer state, and finally starts a coroutine that unloads assets no longer
        /// referenced.
        /// </summary>
        public void DestroyEverything()
        {
            Debug.Log("Destroying all EntityMananger stuff.");
            GameObject iceEntitiesGO = getIceEntitiesRootObject();
            DestroyChildren(iceEntitiesGO);

            GameObject iceLightsGO = getIceLightsRootObject();
            DestroyChildren(iceLightsGO);

            GameObject rpRootGO = getIceRPRootObject();
            DestroyChildren(rpRootGO);

            // The scape hash and CRC sets are cleared with the scape, so a scape received
            // afterwards is not taken as one already loaded.
            ICEscapesManager.Instance.DestroyCurrentScape();
            ICEscapesManager.Instance.scapeHashes.Clear();
            ICEscapesManager.Instance.scapeCRCs.Clear();

            lock (Entities)
            {
                Entities.Clear();
                selectedEntityShapes.Clear();
            }

            lock (mParentEntities)
            {
                mParentEntities.Clear();
            }

            lock (CachedEntityDraggableData)
            {
                CachedEntityDraggableData.Clear();
            }

            lock (Lights)
            {
                Lights.Clear();
                GridLights.Clear();
                LightsWithShadows.Clear();
                lastLightsWithShadows.Clear();
                AnimatingLights.Clear();
                uniformLights.Clear();
            }

            lock (reflectionProbes)
            {
                reflectionProbes.Clear();
            }

            lock (WorldCalibrationMarkers)
            {
                WorldCalibrationMarkers.Clear();
            }

            lock (vrDestinations)
            {
                vrDestinations.Clear();
                // firstStageReceived is reset together with the destinations, under the same lock.
                firstStageReceived = false;
            }

            lock (genericDataFromICE)
            {
                genericDataFromICE.Clear();
            }

            lock (Meshes)
            {
                Meshes.Clear();
                NegativeMeshes.Clear();
                GameObjectUtilities.zeroVolumeMeshes.Clear();

                // Reset with the mesh tables so the next load is again treated as having added no
                // mesh yet.
                successfullyAddedOneMesh = false;
            }

            lock (Textures)
            {
                Textures.Clear();
                Sprites.Clear();
                TexturesToConvertToAlpha.Clear();
            }

            lock (Materials)
            {
                Materials.Clear();
                TranslucentMaterials.Clear();
                SecondMaterials.Clear();
            }

            lock (updateInteractiveQueue)
            {
                updateInteractiveQueue.Clear();
            }
            lock (meshRequests)
            {
                meshRequests.Clear();
            }
            lock (textureRequests)
            {
                textureRequests.Clear();
            }
            lock (iconRequests)
            {
                iconRequests.Clear();
            }
            lock (InteractiveObjectRegistry.interactiveObjects)
            {
                InteractiveObjectRegistry.interactiveObjects.Clear();
            }
            lock (UserInteractionManager.Instance.IceFinishMaterials)
            {
                UserInteractionManager.Instance.IceFinishMaterials.Clear();
            }
            lock(InteractiveObject.groups)
            {
                InteractiveObject.groups.Clear();
            }
            lock (fileChoices)
            {
                fileChoices.Clear();
            }

            // Selection references are dropped after the tables are cleared so nothing still
            // points at destroyed entities.
            mSelectedEntity = null;
            mSelectedGroup = null;
            resetAvatarEntity();

            if (VideoManager.Instance != null)
            {
                VideoManager.Instance.DestroyAllTriggers();
            }

            ConnectionManager.Instance.dataRequestedTime = 0f;
            ConnectionManager.Instance.resetCommands();

            // A memory warning level of 2 or more is lowered to 1; levels 0 and 1 are left as they
            // are.
            if (ReportMemory.displayedWarning >= 2)
            {
                ReportMemory.displayedWarning = 1;
            }

            SceneAnalyzer.Instance.reset();

            // Unloading is put off to a coroutine because the Destroy calls above only take effect
            // at the end of the frame.
            StartCoroutine(finishDestroyEverything());
        }

        /// <summary>
        /// Waits 0.1 s so that the deferred destroys have run, then calls
        /// Resources.UnloadUnusedAssets. The tables were cleared beforehand, so they no longer hold
        /// the meshes, textures and materials, and those assets can be freed.
        /// </summary>
        private IEnumerator finishDestroyEverything() 
        {
            yield return new WaitForSeconds(0.1f);

            Resources.UnloadUnusedAssets();

            Debug.Log("Finished destroying all EntityMananger stuff.");

            StopCoroutine(finishDestroyEverything());
            yield break;
        }

        /// <summary>
        /// Sets avatarEntityId to -1, which marks that no avatar entity is loaded. It also restores
        /// the list of five expected avatar part file names and forgets the texture ids collected
        /// for the avatar.
        /// </summary>
        public void resetAvatarEntity()
        {
            avatarEntityId = -1;
            avatarParts = new string[5] { "body_m.iron", "fingers_l.iron", "fingers_r.iron", "hair1.iron", "hands_m.iron" };
            avatarTextureIds.Clear();
        }

        /// <summary>
        /// The current VR destination is the same value as the current parent entity id; -1 means
        /// the player is on no destination.
        /// </summary>
        public long CurrentVRDestId
        {
            get { return currentParentEntityId; }
        }

        /// <summary>
        /// Only the id is reset; currentParentType keeps its last value.
        /// </summary>
        public void removeFromStage()
        {
            currentParentEntityId = -1;
        }

        /// <summary>
        /// Reports true only when the current parent type is 0.
        /// </summary>
        public bool IsCurrentVRDestAStage
        {
            get
            {
                if (currentParentType == 0)
                {
                    return true;
                }
                return false;
            }
        }

        public bool EntityLoadedThisFrame { get; internal set; } = false;

        /// <summary>
        /// Sets the current destination directly, with no fade and without moving the stage object.
        /// </summary>
        public void setStartingStage(int type, long stageId)
        {
            currentParentType = type;
            currentParentEntityId = stageId;
        }

        /// <summary>
        /// Shorter overload: it sends no avatar filter, so every client acts on it, and it passes
        /// setDirection false, so the (0,0,-1) direction it supplies is stored but never applied to
        /// the stage.
        /// </summary>
        internal void startTransitionTo(long destinationEntityId, int destinationType, double eyeX, double eyeY, double eyeZ, double destinationFloorHeight)
        {
            startTransitionTo(destinationEntityId, destinationType, eyeX, eyeY, eyeZ, 0, 0, -1, destinationFloorHeight, avatarIDs: null, setDirection: false);
        }
        /// <summary>
        /// Begins a faded move to a VR destination. The request is dropped when stage changes are
        /// ignored by settings, when a transition is already running, or when an avatar list is
        /// given that does not contain this client's own player id. Coordinates arrive with Z as
        /// the vertical axis and are stored with Y and Z swapped: eye (1,2,3) becomes Unity
        /// (1,3,2).
        /// </summary>
        internal void startTransitionTo(long destinationEntityId, int destinationType, double eyeX, double eyeY, double eyeZ, double dirX, double dirY, double dirZ, double destinationFloorHeight, long[] avatarIDs, bool setDirection = true)
        {
            Debug.Log("Being sent to VR destination " + destinationEntityId);
            if (Settings.ignoreStageChanges)
            {
                Debug.Log("ignoreStageChanges is true, so ignoring send to VR destination " + destinationEntityId);
                return;
            }
            // The transitioning flag stays set from here until notifyFadedIn, so a second request
            // made during the fade is refused.
            if (!transitioning)
            {
                if (avatarIDs != null)
                {
                    bool foundPlayerId = false;

                    // The self player's flurryIdentifier is what is compared against the targeted
                    // avatar ids.
                    var myPlayerId = IxvoVo.Multiplayer.MultiplayerManager.Instance.GetSelfPlayerDescription();
                    foreach (long avatarId in avatarIDs)
                    {
                        if (avatarId == myPlayerId.flurryIdentifier)
                        {
                            foundPlayerId = true;
                            break;
                        }
                    }
                    if (!foundPlayerId) return;
                }

                transitionDestinationEntityId = destinationEntityId;
                transitionDestinationType = destinationType;
                transitionEye = new Vector3((float)eyeX, (float)eyeZ, (float)eyeY);
                transitionDir = new Vector3((float)dirX, (float)dirZ, (float)dirY);
                transitioningStartTime = Time.time;
                transitionFloorHeight = (float)destinationFloorHeight;
                transitionSetDirection = setDirection;

                // Leaving is always allowed when there is no current destination (-1) or the
                // player is off stage. From any other destination it is allowed only if that
                // destination can be found and it is either not a teleport pad, or the head is
                // less than 0.75 m away from the pad's eye point horizontally. For example, head
                // at (1,1.7,1) and pad eye at (1.5,0,1) give 0.5 m, so the transition goes ahead.
                // If the current destination cannot be looked up, nothing happens.
                bool goAgain = true;
               if (CurrentVRDestId != -1 && CurrentVRDestId != OFF_STAGE_ID)
               {
                   goAgain = false;
                   //check if the distance is < 0.75 meters and the current destination is a 'teleport pad'. If so cancel that previous transition and start a new one
                   VRDestination currentDest = getVRDestination(CurrentVRDestId);
                   if (currentDest != null)
                   {
                       if (currentDest.teleportPad)
                       {
                            // Both points have y set to 0, so only horizontal distance counts and
                            // the user's height plays no part.
                            UnityEngine.Vector3 headLocationXZ = new UnityEngine.Vector3(ClientChooser.getMainCamera().transform.position.x, 0, ClientChooser.getMainCamera().transform.position.z);
                            UnityEngine.Vector3 targetLocationXZ = new UnityEngine.Vector3(currentDest.getUnityEye().x, 0, currentDest.getUnityEye().z);
                           if ((headLocationXZ - targetLocationXZ).magnitude < 0.75f)
                           {
                               goAgain = true;
                           }
                       }
                       else
                       {
                           goAgain = true;
                       }
                   }
               }
                if (goAgain)
                {
                    //do the real transition
                    Debug.Log("Begin transition to VR destination " + destinationEntityId);

                    transitionDestinationEntityId = destinationEntityId;
                    transitionDestinationType = destinationType;
                    transitionEye = new Vector3((float)eyeX, (float)eyeZ, (float)eyeY);
                    transitionDir = new Vector3((float)dirX, (float)dirZ, (float)dirY);
                    transitioningStartTime = Time.time;
                    transitionFloorHeight = (float)destinationFloorHeight;
                    transitionSetDirection = setDirection;
                    //initiate fade out
                    transitioning = true;
                    // The stage itself is moved later, in notifyFadedOut, once the fade has
                    // finished.
                    fadeOutActiveCamera();
                }
            }
            else
            {
                Debug.Log("Already transitioning, so ignoring send to VR destination " + destinationEntityId);
            }
        }

        /// <summary>
        /// Orbiting around an entity is switched off before the zoom coroutine starts, so the two
        /// camera motions do not run together.
        /// </summary>
        public void startZoomTo(ZoomToEntitySettings settings)
        {
            MoveCamera.Instance.RotatingAroundEntity = false;
            StartCoroutine(zoomToAction.zoomToCoroutine(settings));
        }

        /// <summary>
        /// Picks the cameras to fade. On Oculus the left and right eye anchors, found by object
        /// name, go into slots 0 and 1; on other clients the main camera goes into slot 0 and slot
        /// 1 stays empty. Each camera found gets a FadeCamera component if it lacks one, is
        /// registered to call back this manager, and fades out over 1.
        /// </summary>
        public void fadeOutActiveCamera()
        {
            var camerasToFade = new GameObject[2];
            if (ClientChooser.isOculusClient())
            {
                var cams = ClientChooser.getMainCameras();
                foreach (var cam in cams)
                {
                    if (cam.gameObject.name.Equals("LeftEyeAnchor"))
                    {
                        camerasToFade[0] = cam.gameObject;
                    }
                    else if (cam.gameObject.name.Equals("RightEyeAnchor"))
                    {
                        camerasToFade[1] = cam.gameObject;
                    }
                }
            }
            else
            {
                camerasToFade[0] = ClientChooser.getMainCamera();
            }

            for (int i = 0; i < camerasToFade.Length; ++i)
            {
                var cam = camerasToFade[i];
                if (cam != null)
                {
                    if (camerasToFade[i].GetComponent<FadeCamera>() == null)
                    {
                        camerasToFade[i].AddComponent<FadeCamera>();
                    }
                    // Only slot 0 is flagged as the main one, so only its callback moves the stage
                    // in notifyFadedOut.
                    cam.GetComponent<FadeCamera>().notifyWhenFinished(this, i == 0 ? true : false);
                    cam.GetComponent<FadeCamera>().fadeOut(1);
                }
            }
        }

        /// <summary>
        /// This getter and the ones below create their object on first use, at zero local position
        /// and identity rotation, and mark it with DontDestroyOnLoad so it survives scene loads.
        /// Unity's null check also returns true for a destroyed object, so a destroyed object is
        /// created again.
        /// </summary>
        public GameObject getCamCalibrateToWSAdvancedObject()
        {
            if (CamCalibrateToWSAdvanced == null)
            {
                CamCalibrateToWSAdvanced = new GameObject("CamCalibrateToWSAdvanced");
                DontDestroyOnLoad(CamCalibrateToWSAdvanced);
                CamCalibrateToWSAdvanced.transform.localPosition = UnityEngine.Vector3.zero;
                CamCalibrateToWSAdvanced.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamCalibrateToWSAdvanced;
        }
        public GameObject getCamCalibrationMarkerObject()
        {
            if (CamCalibrationMarker == null)
            {
                CamCalibrationMarker = new GameObject("CamCalibrationMarker");
                DontDestroyOnLoad(CamCalibrationMarker);
                CamCalibrationMarker.transform.localPosition = UnityEngine.Vector3.zero;
                CamCalibrationMarker.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamCalibrationMarker;
        }

        public UnityEngine.GameObject getCamCalibrateToWSObject()
        {
            if (CamCalibrateToWS == null)
            {
                CamCalibrateToWS = new GameObject("CamCalibrateToWS");
                DontDestroyOnLoad(CamCalibrateToWS);
                CamCalibrateToWS.transform.localPosition = UnityEngine.Vector3.zero;
                CamCalibrateToWS.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamCalibrateToWS;
        }

        public UnityEngine.GameObject getCamCalibrateToSpinLocationObject()
        {
            if (CamCalibrateToSpinLocation == null)
            {
                CamCalibrateToSpinLocation = new GameObject("CamCalibrateToSpinLocation");
                DontDestroyOnLoad(CamCalibrateToSpinLocation);
                CamCalibrateToSpinLocation.transform.localPosition = UnityEngine.Vector3.zero;
                CamCalibrateToSpinLocation.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamCalibrateToSpinLocation;
        }

        public UnityEngine.GameObject getCamCenterRepositionObject()
        {
            if (CamCenterReposition == null)
            {
                CamCenterReposition = new GameObject("CamCenterReposition");
                DontDestroyOnLoad(CamCenterReposition);
                CamCenterReposition.transform.localPosition = UnityEngine.Vector3.zero;
                CamCenterReposition.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamCenterReposition;
        }

        public UnityEngine.GameObject getCamYardstickCorrectionObject()
        {
            if (CamYardstickCorrection == null)
            {
                CamYardstickCorrection = new GameObject("CamYardstickCorrection");
                DontDestroyOnLoad(CamYardstickCorrection);
                CamYardstickCorrection.transform.localPosition = UnityEngine.Vector3.zero;
                CamYardstickCorrection.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return CamYardstickCorrection;
        }

        /// <summary>
        /// Fade-out callback for one camera. The camera list is rebuilt the same way as in
        /// fadeOutActiveCamera, and isMain picks slot 0 or slot 1. Only the main callback carries
        /// out the move to the stored destination. Every callback then fades its own camera back
        /// in.
        /// </summary>
        public void notifyFadedOut(bool isMain)
        {
            var camerasToFade = new GameObject[2];
            if (ClientChooser.isOculusClient())
            {
                var cams = ClientChooser.getMainCamera().transform.parent.GetComponentsInChildren<Camera>();
                foreach (var cam in cams)
                {
                    if (cam.gameObject.name.Equals("LeftEyeAnchor"))
                    {
                        camerasToFade[0] = cam.gameObject;
                    }
                    else if (cam.gameObject.name.Equals("RightEyeAnchor"))
                    {
                        camerasToFade[1] = cam.gameObject;
                    }
                }
            }
            else
            {
                camerasToFade[0] = ClientChooser.getMainCamera();
            }

            GameObject toFade = null;
            if (isMain)
            {
                toFade = camerasToFade[0];
            }
            else
            {
                toFade = camerasToFade[1];
            }


            if (isMain)
            {
                //the actual change to a new stage take place here.

                var reset = getCamCalibrateToWSObject();

                // The viewpoint is reset on every move, so no offset from an earlier destination
                // carries over.
                var viewpointObject = getViewpointGameObject();
                viewpointObject.transform.localPosition = UnityEngine.Vector3.zero;
                viewpointObject.transform.localRotation = UnityEngine.Quaternion.identity;

                var stageObject = getStageGameObject();

                // For destination type 1, on any client except RIFT_OPTITRACK, the viewpoint is
                // turned and shifted so that the user faces forward and stands over the stage
                // origin.
                if (transitionDestinationType == 1 &&
                    ClientChooser.GetClientType() != ClientChooser.ClientType.RIFT_OPTITRACK)
                {
                    // Vector2.zero converts implicitly to a Vector3 of zero.
                    stageObject.transform.localPosition = UnityEngine.Vector2.zero;
                    stageObject.transform.localRotation = UnityEngine.Quaternion.identity;

                    //rotate the new Viewpoint horizontally forward relative to the current stage.
                    //first, get the vertical cam axis toward which we aim
                    var viewpointOrigin = ICEscapesManager.Instance.getIceScapesOriginObject();
                    UnityEngine.Vector3 vertAxis;
                    // When the camera's up is closer to vertical than its forward, forward is used
                    // as the heading. Otherwise the user is looking steeply up or down, and up is
                    // used, because forward then has almost no horizontal part.
                    if (Mathf.Abs(toFade.transform.up.y) > Mathf.Abs(toFade.transform.forward.y))
                    {
                        vertAxis = toFade.transform.forward;
                    }
                    else
                    {
                        vertAxis = toFade.transform.up;
                    }
                    //project that axis horizontal and work with it in the local space.
                    var vertAxisProjected = UnityEngine.Vector3.ProjectOnPlane(vertAxis, UnityEngine.Vector3.up);
                    vertAxisProjected.Normalize();
                    vertAxisProjected = viewpointOrigin.transform.InverseTransformDirection(vertAxisProjected);

                    // The angle to local +Z comes from acos of the dot product and is always
                    // between 0 and π. It is negated when the heading points toward +X. For
                    // example, a local heading of (1,0,0) gives acos(0) = π/2, which is negated to
                    // -π/2 and becomes -90°, so the rotation below turns the heading back to +Z.
                    var angle = Mathf.Acos(UnityEngine.Vector3.Dot(vertAxisProjected, new UnityEngine.Vector3(0f, 0f, 1f)));

                    //need to know the sign of the angle, which we can get from the dot product with the x axis.
                    if (UnityEngine.Vector3.Dot(vertAxisProjected, new UnityEngine.Vector3(1f, 0f, 0f)) > 0)
                    {
                        angle = -angle;
                    }

                    //rad2deg
                    angle = (180 / Mathf.PI) * angle;

                    //perform rotation
                    viewpointObject.transform.Rotate(new UnityEngine.Vector3(0f, (float)angle, 0f));

                    //slide the new viewpoint so it is above the stage
                    var cameraPosXZ = new UnityEngine.Vector3(toFade.transform.position.x, 0, toFade.transform.position.z);
                    var stagePosXZ = new UnityEngine.Vector3(viewpointOrigin.transform.position.x, 0, viewpointOrigin.transform.position.z);
                    // The offset goes from the camera to the scape origin. With the origin at
                    // (0,0,0) and the camera at (2,1.6,3), it is (-2,0,-3), which puts the origin
                    // under the head.
                    var deltaPos = -cameraPosXZ + stagePosXZ;

                    deltaPos = viewpointOrigin.transform.InverseTransformDirection(deltaPos);
                    viewpointObject.transform.localPosition = deltaPos;
                }

                // The stage height comes from the destination floor height, not from the eye's
                // vertical value.
                var newStagePosition = new UnityEngine.Vector3(transitionEye.x, transitionFloorHeight, transitionEye.z);
                stageObject.transform.localPosition = newStagePosition;

                if (transitionSetDirection)
                    stageObject.transform.localRotation = UnityEngine.Quaternion.LookRotation(transitionDir);

                // Moving to any destination other than off-stage clears the remembered off-stage
                // location and rotation.
                if (transitionDestinationEntityId != OFF_STAGE_ID)
                {
                    Instance.lastOffStageLocation = Vector3.zero;
                    Instance.lastOffStageRotation = Quaternion.identity;
                }
                currentParentEntityId = transitionDestinationEntityId;
                currentParentType = transitionDestinationType;

                Debug.Log("Done transition to VR destination " + transitionDestinationEntityId);
            }
            // Every callback fades its camera back in; notifyFadedIn then ends the transition.
            toFade.GetComponent<FadeCamera>().fadeIn(1);
        }

        public GameObject getVirtualCameraTransformGameObject()
        {
            if (virtualCameraTransform == null)
            {
                virtualCameraTransform = new GameObject("Virtual Camera Transform");
                DontDestroyOnLoad(virtualCameraTransform);
                virtualCameraTransform.transform.localPosition = UnityEngine.Vector3.zero;
                virtualCameraTransform.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return virtualCameraTransform;
        }

        public GameObject getViewpointGameObject()
        {
            if (viewpointObject == null)
            {
                viewpointObject = new GameObject("Current Viewpoint");
                DontDestroyOnLoad(viewpointObject);
                viewpointObject.transform.localPosition = UnityEngine.Vector3.zero;
                viewpointObject.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return viewpointObject;
        }

        public GameObject getStageGameObject()
        {
            if (stageObject == null)
            {
                stageObject = new GameObject("Current Stage");
                DontDestroyOnLoad(stageObject);
                stageObject.transform.localPosition = UnityEngine.Vector3.zero;
                stageObject.transform.localRotation = UnityEngine.Quaternion.identity;
            }

            return stageObject;
        }

        /// <summary>
        /// Clears the flag set by startTransitionTo, so new transitions are accepted again.
        /// </summary>
        public void notifyFadedIn()
        {
            transitioning = false;
        }

        /// <summary>
        /// Swaps a texture on every entity renderer whose _MainTex is the old texture object,
        /// including renderers on inactive children. It does nothing when the ids are equal or when
        /// either texture is not loaded. Entities is locked before Textures.
        /// </summary>
        internal void replaceTextureReferences(long oldTextureId, long newTextureId)
        {
            if (oldTextureId == newTextureId)
                return;

            lock (Entities)
            {
                lock (Textures)
                {
                    if (Textures.ContainsKey(oldTextureId) &&
                        Textures.ContainsKey(newTextureId))
                    {
                        var oldTexture = Textures[oldTextureId];
                        var newTexture = Textures[newTextureId];
                        foreach (var e in Entities.Values)
                        {
                            var gameObject = e.gameObject;
                            var meshRenderers = gameObject.GetComponentsInChildren<MeshRenderer>(true);
                            foreach (var meshRenderer in meshRenderers)
                            {
                                // Reading MeshRenderer.material gives each renderer its own
                                // material instance, so the swap changes only that renderer and
                                // not shared materials.
                                var mat = meshRenderer.material.GetTexture("_MainTex");
                                if (mat != null && mat.Equals(oldTexture))
                                {
                                    meshRenderer.material.SetTexture("_MainTex", newTexture);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Applies a loaded texture to each of the three material tables (second, normal,
        /// translucent) that holds the key, passing the same map flags each time. The result only
        /// tells whether the texture id was loaded: it is true even when no table holds
        /// materialKey, and false only when the texture is missing.
        /// </summary>
        internal bool assignTextureToMaterial(long textureId, string materialKey, bool[] applicableMaps)
        {
            bool succeeded = false;
            if (Textures.ContainsKey(textureId))
            {
                var texture = Textures[textureId];
                if (SecondMaterials.ContainsKey(materialKey))
                {
                    AssignTextureToMaterialInternal(SecondMaterials[materialKey], texture, applicableMaps);
                }
                if (Materials.ContainsKey(materialKey))
                {
                    AssignTextureToMaterialInternal(Materials[materialKey], texture, applicableMaps);
                }
                if (TranslucentMaterials.ContainsKey(materialKey))
                {
                    AssignTextureToMaterialInternal(TranslucentMaterials[materialKey], texture, applicableMaps);
                }
                succeeded = true;
            }

            return succeeded;
        }
    }
}
