/*
 * Builds and updates the scene objects that mirror remote entities described by incoming
 * MessageData, and caches the meshes those entities request. initializeEntity is the main path:
 * under a lock on Entities it either creates a new GameObject or refreshes the existing one
 * through an EntityProcessor chosen by the "EP" key. It then applies class, render mode, group
 * parenting, drag axes, layer, visibility and an optional world matrix. Drag vectors that arrive
 * before their entity or group exists wait in CachedEntityDraggableData and are used up once that
 * object is created or refreshed. addMesh turns flat vertex arrays into Unity meshes, stores them
 * per scale sign and schedules a task for every requester, while lazily created root objects give
 * entities, lights, players and probes shared parents.
 */
using IxvoVo.Multiplayer;
using IxvoVo.Tweakers;
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using Assets.IxvoVo.Scripts.Camera;
using Assets.IxvoVo.Scripts.Utilities;
using Debug = UnityEngine.Debug;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        /// <summary>
        /// Routes one texture into every slot flagged in applicableMaps, read by index as 0
        /// diffuse, 1 normal, 2 height, 3 specular, 4 ambient occlusion and 5 emission. One texture
        /// can land in several slots, and a flag whose property the shader lacks is skipped through
        /// HasProperty.
        /// </summary>
        private void AssignTextureToMaterialInternal(Material mat, Texture tex, bool[] applicableMaps)
        {
            // Diffuse goes to _MainTex when present, otherwise to _FrostTex; a material with
            // neither gets nothing here.
            if (applicableMaps[0])
            {
                if (mat.HasProperty("_MainTex")) { mat.SetTexture("_MainTex", tex); }
                else if (mat.HasProperty("_FrostTex")) { mat.SetTexture("_FrostTex", tex); }
            }
            //[x]diffuse, [ ]normal, [ ]height, [ ]specular, [ ]ambient_occlusion, [x]emit
            if (applicableMaps[0] || applicableMaps[5])
            {
                // The emission map is set only when _EMISSION is already enabled; this method does
                // not turn that keyword on, so a non-emissive material keeps its emission slot
                // untouched.
                if (mat.IsKeywordEnabled("_EMISSION"))
                {
                    mat.SetTexture("_EmissionMap", tex);
                }
            }

            if (applicableMaps[1])
            {
                if (mat.HasProperty("_BumpMap"))
                {
                    // Standard-style shaders pick the variant that samples a map by keyword, so
                    // the keyword is enabled together with the texture; the occlusion slot below
                    // gets no keyword.
                    mat.EnableKeyword("_NORMALMAP");
                    mat.SetTexture("_BumpMap", tex);
                }
            }
            if (applicableMaps[3])
            {
                if (mat.HasProperty("_MetallicGlossMap"))
                {
                    mat.EnableKeyword("_METALLICGLOSSMAP");
                    mat.SetTexture("_MetallicGlossMap", tex);
                }
            }
            if (applicableMaps[2])
            {
                if (mat.HasProperty("_ParallaxMap"))
                {
                    mat.EnableKeyword("_PARALLAXMAP");
                    mat.SetTexture("_ParallaxMap", tex);
                }
            }
            if (applicableMaps[4])
            {
                if (mat.HasProperty("_OcclusionMap"))
                {
                    mat.SetTexture("_OcclusionMap", tex);
                }
            }
        }

        /// <summary>
        /// True only when avatarEntityId is set (not -1), that entity is registered, and its
        /// GameObject has at least five direct children; with four children, for example, it
        /// returns false.
        /// </summary>
        internal bool hasAvatar()
        {
            bool ret = false;
            if (avatarEntityId != -1 && Entities.ContainsKey(avatarEntityId))
            {
                if (Entities[avatarEntityId].gameObject.transform.childCount >= 5)
                {
                    ret = true;
                }
            }
            return ret;
        }

        /// <summary>
        /// Applies one entity message, reading ID, U, EP, NM, CLASS, LM, RM, GID, DRAG_X/Y/Z, LY
        /// and WM. Most missing keys leave old values alone, but numberOfMeshes and Class reset to
        /// -1 and null.
        /// </summary>
        internal void initializeEntity(MessageData messageData)
        {
            // Each arriving entity restarts the message timer and pushes SafeTimeToRender one
            // second past the current frame time again.
            timeSinceLastMessage.Restart();

            this.EntityLoadedThisFrame = true;
            SafeTimeToRender = Time.time + 1.0f;

            EntityComponent entity = null;
            long id;
            lock (this.Entities)
            {
                // these deal with RenderStyleHelper which allows changes to parts of an avatar dependent on 
                // the avatar being bulk rendered - not sure if anyone uses this feature but if they do need to keep it
                bool partial = messageData.containsBoolean("U") ? messageData.getBoolean("U") : false;
                InteractiveObjectBehavior[] iobs = null;
                id = messageData.getLong("ID");
                string entityProcessorType = null;
                if (messageData.containsString("EP")) entityProcessorType = messageData.getString("EP");
                // A full update on a known id first detaches interactive objects and clears the
                // entity; the id stays in Entities, so the branch below then refreshes instead of
                // creating. A partial update skips clearing, keeps iobs null and refreshes in
                // place.
                if (this.Entities.ContainsKey(id) && !partial)
                {
                    this.clearEntity(out entity, out iobs, id);
                    entity.clear();
                }
                // CreateEntityGameObject runs only for ids never seen before.
                if (!this.Entities.ContainsKey(id))
                {
                    entity = CreateEntityGameObject(iobs, messageData, id, entityProcessorType);
                }
                else
                {
                    RefreshEntityGameObject(iobs, messageData, id, entityProcessorType);
                }
                // Reread from the dictionary because both paths store the processor's returned
                // component there, which may differ from the one cleared above.
                entity = this.Entities[id];
                if (MoveCamera.Instance != null)
                {
                    MoveCamera.Instance.ForceCTAARefresh();
                }
            }

            // NM absent gives -1, which does not count as zero; only an explicit 0 triggers the
            // immediate placement from the WM matrix further down.
            entity.numberOfMeshes = messageData.containsInt("NM") ? messageData.getInt("NM") : -1;
            entity.Id = id;
            // CLASS absent resets Class to null rather than keeping the previous value.
            entity.Class = messageData.containsString("CLASS") ? messageData.getString("CLASS") : null;
            if (recordMessageTimingStatistics)
            {
                messageTimingStatistics.Add("initializeEntity: " + entity.Id + "\t" + entity.Class + "\t" + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            // LightMask keeps its previous value when LM is missing.
            if (messageData.containsInt("LM")) entity.LightMask = messageData.getInt("LM");

            // RM is honoured only when running as an AR player on a HoloLens client; everywhere
            // else it is ignored.
            if (Settings.isARPlayer)
            {
                bool isHoloLens = false;
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.HOLOLENS) isHoloLens = true;
                if (isHoloLens && messageData.containsInt("RM"))
                {
                    // in the particular case of the  HoloLens, we need to do something with the  RenderMode object
                    RenderMode origRenderMode = entity.RenderMode;
                    // RM is a position in Enum.GetValues, which lists values sorted by their
                    // underlying number, not a raw enum value; an index past the last value throws
                    // IndexOutOfRangeException.
                    entity.RenderMode = (RenderMode)Enum.GetValues(typeof(RenderMode)).GetValue(messageData.getInt("RM"));

                    // Renderers are touched only when the mode changes, so resending the same RM
                    // leaves their materials as they are.
                    if (entity.RenderMode != origRenderMode)
                    {
                        foreach (Renderer rendererer in entity.GetComponentsInChildren<Renderer>())
                        {
                            // NORMAL re-enables each renderer and asks RenderingManager to restore
                            // its material, OCCLUSION shows it with OcclusionMaterial, and NONE
                            // disables it.
                            if (entity.RenderMode == RenderMode.NORMAL)
                            {
                                rendererer.enabled = true;
                                RenderingManager.Instance.restoreMaterial(rendererer);
                            }
                            if (entity.RenderMode == RenderMode.OCCLUSION)
                            {
                                rendererer.enabled = true;
                                rendererer.sharedMaterial = OcclusionMaterial;
                            }
                            if (entity.RenderMode == RenderMode.NONE)
                            {
                                rendererer.enabled = false;
                            }
                        }
                    }
                }
            }

            // A GID equal to the entity's own id puts it back under the entities root at the
            // origin; any other value makes it a child of the IceEntityGroup with that id.
            if (messageData.containsLong("GID"))//this entity is a child of a parent, move it accordingly!
            {
                long entityGroupId = messageData.getLong("GID");
                if (entityGroupId == id)
                {
                    // We have moved the entity into a group, probably  because we moved it to a different
                    //  environment  (e.g. ASR)
                    entity.transform.SetParent(this.getIceEntitiesRootObject().transform, false);
                    entity.transform.localPosition = Vector3.zero;
                    entity.transform.localRotation = Quaternion.identity;
                }
                else
                {
                    // The entity is detached from its previous parent only when the group id
                    // differs from the one it already has.
                    if (entity.ParentGroupId != entityGroupId)  // remove it from prior parent
                    {
                        RemoveEntityFromParent(entity);
                    }

                    if (mParentEntities.ContainsKey(entityGroupId))  // known parent, just add as a child
                    {
                        mParentEntities[entityGroupId].AddChildEntity(entity);
                    }
                    else  // parent not found. create a new parent GameObject and add this as a child
                    {
                        // A new group is a plain GameObject under the entities root at identity,
                        // registered in mParentEntities so later members with the same GID join
                        // it.
                        GameObject parent = new GameObject("Group " + entityGroupId);
                        GameObject iceEntitiesRoot_ = this.getIceEntitiesRootObject();
                        parent.transform.SetParent(iceEntitiesRoot_.transform, false);
                        parent.transform.localPosition = Vector3.zero;
                        parent.transform.localRotation = Quaternion.identity;
                        IceEntityGroup group = new IceEntityGroup(entityGroupId, parent, this.HighlightMaterial);
                        group.AddChildEntity(entity);
                        mParentEntities.Add(entityGroupId, group);

                        // initialize this group's draggable if we have cached data for it
                        lock (this.CachedEntityDraggableData)
                        {
                            if (this.CachedEntityDraggableData.ContainsKey(entityGroupId))
                            {
                                this.EnsureDraggableComponent(parent).InitFromCache(this.CachedEntityDraggableData[entityGroupId]);
                                // Removing the entry means the cached vectors initialise the
                                // group's draggable once; later InitializeEntityDraggable calls
                                // for this id find the group in mParentEntities and update it
                                // directly.
                                this.CachedEntityDraggableData.Remove(entityGroupId);
                            }
                        }
                    }
                }
            }

            //draggable
            if (messageData.containsFloatArray("DRAG_X"))
            {
                // Components 1 and 2 swap because the sender is Z-up and Unity is Y-up, e.g.
                // DRAG_X (1, 0, 3) becomes (1, 3, 0). Each array needs at least three floats, and
                // the first draggable added also gives colliders rigidbodies.
                float[] vectorX = messageData.getFloatArray("DRAG_X");
                EnsureDraggableComponent(entity.gameObject).dragVectorX = new Vector3(vectorX[0], vectorX[2], vectorX[1]);
            }

            if (messageData.containsFloatArray("DRAG_Y"))
            {
                float[] vectorY = messageData.getFloatArray("DRAG_Y");
                EnsureDraggableComponent(entity.gameObject).dragVectorY = new Vector3(vectorY[0], vectorY[2], vectorY[1]);
            }

            if (messageData.containsFloatArray("DRAG_Z"))
            {
                float[] vectorZ = messageData.getFloatArray("DRAG_Z");
                EnsureDraggableComponent(entity.gameObject).dragVectorZ = new Vector3(vectorZ[0], vectorZ[2], vectorZ[1]);
            }

            if (messageData.containsString("LY"))
            {
                entity.LayerID = messageData.getString("LY");
            }

            // Hidden ids are deactivated again every time they are re-sent; the object stays
            // registered in Entities.
            if (hiddenEntities.Contains(id))
            {
                entity.gameObject.SetActive(false);
            }

            // The 12 doubles are read row-major into the top three rows of a 4x4 matrix, so
            // elements 3, 7 and 11 form the translation column; the bottom row is fixed to (0, 0,
            // 0, 1), dropping any projective part.
            if (messageData.containsDoubleArray("WM"))  // if we have a matrix, use it!
            {
                double[] speedTreeMatrix = messageData.getDoubleArray("WM");
                Matrix4x4 unityTransformMatrix = new Matrix4x4();
                unityTransformMatrix.SetRow(0, new Vector4((float)speedTreeMatrix[0], (float)speedTreeMatrix[1], (float)speedTreeMatrix[ 2], (float)speedTreeMatrix[ 3]));
                unityTransformMatrix.SetRow(1, new Vector4((float)speedTreeMatrix[4], (float)speedTreeMatrix[5], (float)speedTreeMatrix[6], (float)speedTreeMatrix[7]));
                unityTransformMatrix.SetRow(2, new Vector4((float)speedTreeMatrix[8], (float)speedTreeMatrix[9], (float)speedTreeMatrix[10], (float)speedTreeMatrix[11]));
                unityTransformMatrix.SetRow(3, new Vector4(0, 0, 0, 1));

                Vector3 effectPosition;
                Vector3 effectEulerRotation;
                Vector3 effectScale;
                // evaluateMatrix splits the matrix into position, Euler angles and scale; only the
                // rotation is turned back into a quaternion when stored.
                TransformationUtilities.evaluateMatrix(unityTransformMatrix, out effectPosition, out effectEulerRotation, out effectScale);

                {
                    // The decomposed pose is stored on the entity in every case, but the
                    // GameObject's transform is written here only for entities with zero meshes.
                    entity.hasIceMatrix = true;

                    entity.icePosition = effectPosition;
                    entity.iceRotation = Quaternion.Euler(effectEulerRotation);
                    entity.iceScale = effectScale;

                    // no meshes situation: position these entities ASAP since they have no pending mesh async callbacks to sort things out for us.
                    if (entity.numberOfMeshes == 0)
                    {
                        entity.icePositionSuperceded = false;  // reset marker
                        entity.gameObject.transform.position = entity.icePosition;
                        entity.gameObject.transform.rotation = entity.iceRotation;
                        entity.gameObject.transform.localScale = entity.iceScale;
                    }
                }
            }
        }

        private void RefreshEntityGameObject(InteractiveObjectBehavior[] iobs, MessageData messageData, long entityID, String entityProcessorType)
        {
            // The old GameObject is kept and its transform reset before processing, so the
            // processor starts from identity local position, rotation and scale and nothing
            // carries over from the previous message. The dictionary entry is then overwritten
            // with the returned component before cached drag vectors and the preserved interactive
            // behaviour are reattached.
            GameObject go = this.Entities[entityID].gameObject;

            // reset transform data
            resetTransform(go);

            EntityProcessor processor = this.GetEntityProcessor(entityProcessorType);

            var newEntity = processor.GetOrCreateEntityComponent(go);
            processor.ProcessEntity(newEntity, messageData);

            this.Entities[entityID] = newEntity;
            AddCachedEntityDragableDataToEntity(entityID, newEntity);

            AddInteractiveBehaviorToEntity(iobs, go);

        }

        /// <summary>
        /// Any AnimatingHelper is halted before the local transform is set to zero position, no
        /// rotation and unit scale.
        /// </summary>
        private static void resetTransform(GameObject go)
        {
            AnimatingHelper ah = go.GetComponent<AnimatingHelper>();
            if (ah != null)
            {
                ah.halt();
            }
            go.transform.localPosition = Vector3.zero;
            go.transform.localRotation = Quaternion.identity;
            go.transform.localScale = Vector3.one;
        }

        /// <summary>
        /// Creates a fresh GameObject named "Entity &lt;id&gt;"; nothing in this method parents it,
        /// so placement under a group or the entities root comes from the GID handling in
        /// initializeEntity.
        /// </summary>
        private EntityComponent CreateEntityGameObject(InteractiveObjectBehavior[]  iobs, MessageData messageData, long entityID, String entityProcessorType)
        {
            EntityComponent entity;
            GameObject go = new GameObject("Entity " + entityID);
            EntityProcessor processor = this.GetEntityProcessor(entityProcessorType);

            entity = processor.GetOrCreateEntityComponent(go);
            processor.ProcessEntity(entity, messageData);
            this.Entities[entityID] = entity;
            AddCachedEntityDragableDataToEntity(entityID, entity);
            AddInteractiveBehaviorToEntity(iobs, go);

            return entity;
        }

        /// <summary>
        /// Interactivity is reattached only when exactly one InteractiveObjectBehavior was
        /// collected from the cleared entity; with zero or several the object gets none. The
        /// component copies the old one, gets a fresh token, and the old interactive object is
        /// registered again under its key.
        /// </summary>
        private static void AddInteractiveBehaviorToEntity(InteractiveObjectBehavior[]  iobs, GameObject go)
        {
            if (iobs != null && iobs.Length == 1)
            {
                var iob = go.GetComponent<InteractiveObjectBehavior>();
                if (iob == null)
                    iob = go.AddComponent<InteractiveObjectBehavior>();

                iob.copy(iobs[0]);
                iob.resetToken();
                InteractiveObjectRegistry.registerInteractiveObject(iobs[0].interactiveObject.key, iobs[0].interactiveObject);
            }
        }

        /// <summary>
        /// Uses up the cached drag vectors for this id: the draggable is created if needed,
        /// initialised from the cache, forced unlocked, and the entry removed so it applies once.
        /// Unlike the group path in initializeEntity, this path also clears IsLocked.
        /// </summary>
        private void AddCachedEntityDragableDataToEntity(long entityID, EntityComponent entity)
        {
            lock (this.CachedEntityDraggableData)
            {
                if (this.CachedEntityDraggableData.ContainsKey(entityID))
                {
                    var draggable = EnsureDraggableComponent(entity.gameObject);
                    draggable.InitFromCache(this.CachedEntityDraggableData[entityID]);
                    if (draggable.IsLocked)
                    {
                        Debug.Log("Dragging: Entity " + entityID + " unlocked.");
                        draggable.IsLocked = false;
                    }
                    this.CachedEntityDraggableData.Remove(entityID);
                }
            }
        }

        /// <summary>
        /// Null selects "Default" silently; an unknown name logs an error and falls back to
        /// "Default". EntityProcessors must hold "Default", otherwise the indexer throws
        /// KeyNotFoundException.
        /// </summary>
        private EntityProcessor GetEntityProcessor(string entityProcessorType)
        {
            EntityProcessor processor = null;
            if (entityProcessorType != null && this.EntityProcessors.ContainsKey(entityProcessorType))
            {
                processor = this.EntityProcessors[entityProcessorType];
            }
            else
            {
                if (entityProcessorType != null)
                {
                    Debug.LogError(entityProcessorType + " EntityProcessor does not exist.  Resorting to default EntityProcessor.");
                }
                processor = this.EntityProcessors["Default"];
            }

            return processor;
        }

        /// <summary>
        /// Prepares an entity for reuse without removing it from Entities: every
        /// InteractiveObjectBehavior in its hierarchy claims its objects and is unregistered under
        /// "index:entityID", and the array goes back to initializeEntity. Clearing the avatar
        /// entity also calls resetAvatarEntity.
        /// </summary>
        private void clearEntity(out EntityComponent entity, out InteractiveObjectBehavior[] iobs, long entityID)
        {
            entity = this.Entities[entityID];
            if (entity != null)
            {
                iobs = entity.GetComponentsInChildren<InteractiveObjectBehavior>();
                if (iobs != null)
                {
                    for (int i = 0; i < iobs.Length; i++)
                    {
                        iobs[i].claimObjectsBeforeClear(entityID);
                        InteractiveObjectRegistry.unregisterInteractiveObject("" + iobs[i].interactiveObject.index + ":" + entityID);
                    }
                }
            }
            else
            {
                iobs = null;
            }

            if (entityID == avatarEntityId)
            {
                resetAvatarEntity();
            }
        }

        /// <summary>
        /// Only on the first add of DraggableComponent does every child MeshCollider without a
        /// Rigidbody get a kinematic, gravity-free body; colliders added afterwards are not covered
        /// by later calls because the component then already exists.
        /// </summary>
        private DraggableComponent EnsureDraggableComponent(GameObject entity)
        {
            DraggableComponent draggable = entity.GetComponent<DraggableComponent>();
            if (draggable == null)
            {
                draggable = entity.AddComponent<DraggableComponent>();
                // add in rigidbodies to collision meshes
                MeshCollider[] meshColliders = entity.GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider collider in meshColliders)
                {
                    if (collider.GetComponent<Rigidbody>() == null)
                    {
                        var body = collider.gameObject.AddComponent<Rigidbody>();
                        body.useGravity = false;
                        body.isKinematic = true;
                    }
                }
            }
            return draggable;
        }

        /// <summary>
        /// Groups are checked first, so an id present in both maps targets the group object.
        /// All-zero vectors change nothing, not even the cache; otherwise the vectors go onto an
        /// existing object or into CachedEntityDraggableData, where a newer call replaces an older
        /// entry for the same id.
        /// </summary>
        internal void InitializeEntityDraggable(long id, Vector3 dragVectorX, Vector3 dragVectorY, Vector3 dragVectorZ)
        {
            GameObject entityObject = null;
            if (this.mParentEntities.ContainsKey(id))
            {
                entityObject = this.mParentEntities[id].groupGameObject;
            }
            else if (this.Entities.ContainsKey(id))
            {
                if (this.Entities[id] != null)
                {
                    entityObject = this.Entities[id].gameObject;
                }
            }

            // For example (0,0,0), (0,0,0), (0,1,0) passes because the third vector's magnitude is
            // 1.
            if (dragVectorX.magnitude > 0f ||
                dragVectorY.magnitude > 0f ||
                dragVectorZ.magnitude > 0f)
            {
                if (entityObject != null)
                {
                    // If entity exists, instantiate a Draggable component on entity.
                    // We don't do this during loading, currently, because we need to 
                    // create a composite GameObject for the entity to allow iPad rotation.
                    var draggable = this.EnsureDraggableComponent(entityObject);
                    draggable.dragVectorX = dragVectorX;
                    draggable.dragVectorY = dragVectorY;
                    draggable.dragVectorZ = dragVectorZ;
                    if (draggable.IsLocked)
                    {
                        // generally we should never be locked, but just in case we'll unlock here
                        draggable.IsLocked = false;
                        Debug.Log("Dragging: Entity " + id + " Unlocked");
                        // Unlocking also drops the id from lockedDraggables under its own lock,
                        // keeping that map in step with IsLocked.
                        lock (this.lockedDraggables)
                        {
                            if (lockedDraggables.ContainsKey(id))
                            {
                                lockedDraggables.Remove(id);
                            }
                        }
                    }
                }
                else
                {
                    // Otherwise save draggable vectors in map until entity is created.
                    CachedEntityDraggableData cachedData = new CachedEntityDraggableData();
                    cachedData.dragVectorX = dragVectorX;
                    cachedData.dragVectorY = dragVectorY;
                    cachedData.dragVectorZ = dragVectorZ;
                    lock (this.CachedEntityDraggableData)
                    {
                        this.CachedEntityDraggableData[id] = cachedData;
                    }
                }
            }
        }

        /// <summary>
        /// The prefab is instantiated only the first time an id appears, named from description and
        /// parented to the entities root; later calls reuse the object, keep the first name and
        /// only update the pose. NotifyMarkerCreated runs on every call, not just on creation.
        /// </summary>
        public void InitializeWorldCalibrationMarker(long id, float x, float y, float z, float heading, string description)
        {
            /**
             * Remember that in ICE, Z is up!
             */
            lock (this.WorldCalibrationMarkers)
            {
                GameObject markerObject = null;
                // An empty description becomes "Marker" before any name is assigned.
                if (description.Length == 0)
                {
                    description = "Marker";
                }

                this.WorldCalibrationMarkers.TryGetValue(id, out markerObject);
                if (markerObject == null)
                {
                    markerObject = GameObject.Instantiate<GameObject>(WorldCalibrationMarkerPrefab);
                    markerObject.name = description;
                    GameObject rootGroup = this.getIceEntitiesRootObject();
                    markerObject.transform.SetParent(rootGroup.transform, false);
                    this.WorldCalibrationMarkers.Add(id, markerObject);
                }

                // Source values are inches with Z up: each is scaled to metres and y and z swap
                // places, so source (10, 20, 30) becomes local (10, 30, 20) times
                // INCHES_TO_METERS.
                markerObject.transform.localPosition = new Vector3(x * ConversionUtilities.INCHES_TO_METERS,
                                                                    z * ConversionUtilities.INCHES_TO_METERS,
                                                                    y * ConversionUtilities.INCHES_TO_METERS);
                // Heading is in radians and negated about Unity's up axis, e.g. π/2 gives -90
                // degrees around Y; swapping y and z flips handedness, which reverses the sense of
                // rotation.
                markerObject.transform.localRotation = Quaternion.AngleAxis(-heading * Mathf.Rad2Deg, Vector3.up);

                NotifyMarkerCreated(id, markerObject);
            }
        }

        /// <summary>
        /// Each root getter creates a named empty GameObject at the world origin on first access
        /// and returns the same one afterwards; Unity's overloaded null check also recreates it if
        /// it was destroyed.
        /// </summary>
        public GameObject getIcePlayersRootObject()
        {
            if (this.icePlayersRoot == null)
            {
                this.icePlayersRoot = new GameObject("Ice Players");
                this.icePlayersRoot.transform.position = Vector3.zero;
                this.icePlayersRoot.transform.rotation = Quaternion.identity;
            }
            return this.icePlayersRoot;
        }

        public GameObject getIceInteractiveTokensRootObject()
        {
            if (this.icInteractiveTokensRoot == null)
            {
                this.icInteractiveTokensRoot = new GameObject("Ice Interactive Tokens");
                this.icInteractiveTokensRoot.transform.position = Vector3.zero;
                this.icInteractiveTokensRoot.transform.rotation = Quaternion.identity;
            }
            return this.icInteractiveTokensRoot;
        }

        public GameObject getIceLightsRootObject()
        {
            if (this.iceLightsRoot == null)
            {
                this.iceLightsRoot = new GameObject("Ice Lights");
                this.iceLightsRoot.transform.position = Vector3.zero;
                this.iceLightsRoot.transform.rotation = Quaternion.identity;
            }
            return this.iceLightsRoot;
        }

        public GameObject getIceRPRootObject()
        {
            if (this.iceRPRoot == null)
            {
                this.iceRPRoot = new GameObject("Ice Reflection Probes");
                this.iceRPRoot.transform.position = Vector3.zero;
                this.iceRPRoot.transform.rotation = Quaternion.identity;
            }
            return this.iceRPRoot;
        }

        public GameObject getIceEntitiesRootObject()
        {
            if (this.iceEntitiesRoot == null)
            {
                this.iceEntitiesRoot = new GameObject("Ice Entities");
                this.iceEntitiesRoot.transform.position = Vector3.zero;
                this.iceEntitiesRoot.transform.rotation = Quaternion.identity;
            }
            return this.iceEntitiesRoot;
        }

        /// <summary>
        /// The chain is site object, then scapes origin, then the four roots. SetParent with
        /// worldPositionStays false keeps each root's identity local transform, so the roots follow
        /// the scapes origin wherever it sits.
        /// </summary>
        public void setupGameObjectHierarchy()
        {
            GameObject siteObject = ICEscapesManager.Instance.getIceSiteLocationObject();
            GameObject iceScapesObject = ICEscapesManager.Instance.getIceScapesOriginObject();

            GameObject iceEntitiesRoot = this.getIceEntitiesRootObject();
            GameObject iceLightsRoot = this.getIceLightsRootObject();
            GameObject icePlayersRoot = this.getIcePlayersRootObject();
            GameObject iceRPRoot = this.getIceRPRootObject();

            iceScapesObject.transform.SetParent(siteObject.transform, false);
            iceEntitiesRoot.transform.SetParent(iceScapesObject.transform, false);
            iceLightsRoot.transform.SetParent(iceScapesObject.transform, false);
            icePlayersRoot.transform.SetParent(iceScapesObject.transform, false);
            iceRPRoot.transform.SetParent(iceScapesObject.transform, false);

            if (Settings.connectDirectlyToICE && TweakerManager.Instance != null)
            {
                // This SetParent omits the second argument, which defaults to keeping the world
                // pose, unlike the calls above.
                TweakerManager.Instance.transform.parent.transform.SetParent(iceScapesObject.transform);
            }

        }

        /// <summary>
        /// Returns a detached clone of one avatar part, or null when no avatar id is set, the
        /// avatar is not registered or no child has the part's name. avatarParts is indexed by the
        /// enum's integer value, and the clone's own Renderer is enabled even if the original's is
        /// off.
        /// </summary>
        public GameObject getCopyAvatarPart(AvatarPart part)
        {
            GameObject ret = null;
            if (avatarEntityId != -1)
            {
                lock (Entities)
                {
                    if (Entities.ContainsKey(avatarEntityId))
                    {
                        Transform partT = Entities[avatarEntityId].gameObject.transform.Find(avatarParts[(int)part]);
                        if (partT != null)
                        {
                            GameObject partC = GameObject.Instantiate(partT.gameObject);
                            partC.GetComponent<Renderer>().enabled = true;
                            ret = partC;
                        }
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Walks current and all descendants depth first. Going transparent records each
        /// MeshRenderer's material and swaps in the ghost material with the same main texture;
        /// going back reapplies the recorded one. Restore leaves entries in place, so Add throws
        /// ArgumentException for an object made transparent again, and restoring an unrecorded
        /// object throws KeyNotFoundException.
        /// </summary>
        public void changeAllMaterials(bool isWorldTransparent, GameObject current)
        {
            if (current.GetComponent<MeshRenderer>() != null)
            {
                MeshRenderer mr = current.GetComponent<MeshRenderer>();
                if (isWorldTransparent)
                {
                    // add original to dict
                    rememberMaterials.Add(current, mr.material);
                }
                // Reading mr.material gives the renderer its own material instance, so the texture
                // comes from whatever material is currently shown.
                Texture tex = mr.material.mainTexture;
                if (isWorldTransparent)
                {
                    GameObjectUtilities.setMaterial(current, MultiplayerManager.Instance.GhostConeMaterial, tex);
                }
                else
                {
                    GameObjectUtilities.setMaterial(current, rememberMaterials[current], tex);
                }
            }
            for (int i = 0; i < current.transform.childCount; i++)
            {
                Transform child = current.transform.GetChild(i);
                changeAllMaterials(isWorldTransparent, child.gameObject);
            }
        }

        /// <summary>
        /// Builds one Mesh from flat arrays and stores it under meshId in Meshes or NegativeMeshes
        /// by the component's negativeScale, so one id can hold a mirrored and an unmirrored
        /// version. A mesh already cached for that sign is not rebuilt.
        /// </summary>
        private void addMeshToCache(MeshComponent meshComponent, long meshId, float[] verts, int[] indices, float[] normals, float[] texCoords, float[] texCoords2, double[] meshParams)
        {
            if (meshComponent.negativeScale == false && !this.Meshes.ContainsKey(meshId) ||
                meshComponent.negativeScale == true && !this.NegativeMeshes.ContainsKey(meshId))
            {
                Mesh newMesh = new Mesh();
                newMesh.name = meshId.ToString();
                // Vertex count is verts.Length / 3; above 65000 the index buffer switches to
                // 32-bit, e.g. 200,000 floats give 66,666 vertices.
                if (verts.Length / 3 > 65000) newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                newMesh.vertices = ConversionUtilities.arrayToVector3(verts, meshComponent.negateScale);
                // Without indices, every three consecutive vertices form a triangle; for negative
                // scale each triple is reversed, e.g. vertices 0, 1, 2 become triangle (2, 1, 0),
                // undoing the winding flip caused by mirroring.
                if (indices == null)
                {
                    int[] primitives = new int[newMesh.vertices.Length];
                    for (int i = 0; i < primitives.Length; i+=3)
                    {
                        if (meshComponent.negativeScale)
                        {
                            primitives[i] = i + 2;
                            primitives[i+1] = i + 1;
                            primitives[i+2] = i;
                        } else
                        {
                            primitives[i] = i;
                            primitives[i+1] = i + 1;
                            primitives[i+2] = i + 2;
                        }

                    }
                    newMesh.triangles = primitives;
                }
                else
                {
                    // tris is the caller's indices array, so the swap of first and third index
                    // changes that array in place; addMesh builds the normal variant before the
                    // negative one, so the normal variant still sees the original order.
                    int[] tris = indices;
                    if (meshComponent.negativeScale)
                    {
                        for (int i = 0; i < tris.Length; i += 3)
                        {
                            int t = tris[i];
                            tris[i] = tris[i + 2];
                            tris[i + 2] = t;
                        }
                    }
                    newMesh.triangles = tris;
                }

                // Missing UVs become zeros, two per vertex, so uv always matches the vertex count.
                if (texCoords == null || texCoords.Length == 0)
                {
                    texCoords = new float[verts.Length / 3 * 2];
                    for (int i1 = 0; i1 < texCoords.Length; i1++) { texCoords[i1] = 0.0f; }
                }

                newMesh.uv = ConversionUtilities.arrayToVector2(texCoords);

                // Without supplied normals Unity computes them from the triangles just set.
                if (normals == null || normals.Length == 0)
                {
                    newMesh.RecalculateNormals();
                }
                else
                {
                    newMesh.normals = ConversionUtilities.arrayToVector3(normals, meshComponent.negateScale);
                }

                // CULL_MODE "None" makes the mesh double-sided in geometry: vertices and UVs are
                // appended a second time, and every triangle is repeated with reversed winding and
                // indices shifted by the original vertex count.
                if (meshComponent.meshParams.ContainsKey(MeshConstants.CULL_MODE) && ((String)meshComponent.meshParams[MeshConstants.CULL_MODE]).Equals("None"))
                {
                    Vector3[] originalVerts = newMesh.vertices;
                    Vector3[] vertices = new Vector3[originalVerts.Length * 2];
                    int[] originalTris = newMesh.triangles;
                    int[] triangles = new int[originalTris.Length * 2];
                    Vector2[] originalUVs = newMesh.uv;
                    Vector2[] uvs = new Vector2[originalUVs.Length * 2];
                    Vector3[] originalNormals = newMesh.normals;
                    Vector3[] normals1 = new Vector3[originalNormals.Length * 2];

                    for (int i = 0; i < vertices.Length; i++)
                    {
                        vertices[i] = originalVerts[i % originalVerts.Length];
                    }
                    for (int i = 0; i < triangles.Length; i++)
                    {
                        if (i < originalTris.Length)
                        {
                            triangles[i] = originalTris[i];
                        }
                        else
                        {
                            // Trace: one triangle (a, b, c) with n vertices gives, at i = 3, (c+n,
                            // b+n, a+n) in slots 3 to 5; the extra i += 2 plus the loop step then
                            // jumps to the next triple.
                            triangles[i] = originalTris[(i + 2) % originalTris.Length] + originalVerts.Length;
                            triangles[i+1] = originalTris[(i + 1) % originalTris.Length] + originalVerts.Length;
                            triangles[i+2] = originalTris[i % originalTris.Length] + originalVerts.Length;
                            i += 2;
                        }
                    }
                    for (int i = 0; i < uvs.Length; i++)
                    {
                        uvs[i] = originalUVs[i % originalUVs.Length];
                    }
                    // The doubled count is checked again because duplication can cross the limit,
                    // e.g. 40,000 vertices become 80,000.
                    if (vertices.Length > 65000) newMesh.indexFormat = UnityEngine.Rendering.IndexFormat.UInt32;
                    newMesh.vertices = vertices;
                    newMesh.triangles = triangles;
                    newMesh.uv = uvs;
                    // Supplied normals are kept for the first half and negated for the copy so
                    // back faces are lit from their own side; otherwise normals are recalculated
                    // from the doubled triangles.
                    if (normals == null || normals.Length == 0)
                    {
                        newMesh.RecalculateNormals();
                    }
                    else
                    {
                        for (int i = 0; i < normals1.Length; i++)
                        {
                            if (i < originalNormals.Length)
                            {
                                normals1[i] = originalNormals[i];
                            }
                            else
                            {
                                normals1[i] = -originalNormals[i % originalNormals.Length];
                            }
                        }
                        newMesh.normals = normals1;
                    }
                }

                // The cache entry keeps negateScale and negativeScale alongside the mesh.
                if (!meshComponent.negativeScale)
                {
                    Meshes.Add(meshId, new MeshAndScale(newMesh, meshComponent.negateScale, meshComponent.negativeScale));
                }
                else
                {
                    NegativeMeshes.Add(meshId, new MeshAndScale(newMesh, meshComponent.negateScale, meshComponent.negativeScale));
                }
                // Every newly built mesh, including a second sign variant of the same id, adds its
                // vertex count to SceneAnalyzer.
                SceneAnalyzer.Instance.addVertices(0, newMesh.vertexCount);
            }
        }
        
        /// <summary>
        /// meshRequests must hold a list for meshId, otherwise the indexer throws
        /// KeyNotFoundException. The mesh is built at most once per scale sign, using the first
        /// live requester of each sign as the template, then every live requester gets an
        /// UpdateMeshInstanceWithMeshTask.
        /// </summary>
        internal void addMesh(long meshId, float[] verts, int[] indices, float[] normals, float[] texCoords, float[] texCoords2, double[] meshParams)
        {
            if (recordMessageTimingStatistics)
            {
                messageTimingStatistics.Add("addMesh: " + meshId + "\t" + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            this.ReceivedMeshes = true;
            SafeTimeToRender = Time.time + 1.0f;
            // The lock on Meshes covers reading requests, building into both caches and removing
            // the request entry.
            lock (Meshes)
            {
                List<GameObject> requesters = meshRequests[meshId];
                MeshComponent normalComponent = null;
                GameObject normalRequester = null;
                MeshComponent negativeComponent = null;
                GameObject negativeRequester = null;
                foreach (GameObject requester in requesters) // find the entity that made the mesh request and extract its transform matrix
                {
                    // Requesters destroyed since asking compare equal to null through Unity's
                    // overloaded operator and are skipped.
                    if (requester == null) continue;
                    if (requester.GetComponent<MeshComponent>().negativeScale)
                    {
                        if (negativeComponent == null)
                        {
                            negativeComponent = requester.GetComponent<MeshComponent>();
                            negativeRequester = requester;
                        }
                    }
                    else
                    {
                        if (normalComponent == null)
                        {
                            normalComponent = requester.GetComponent<MeshComponent>();
                            normalRequester = requester;
                        }
                    }
                    // Scanning stops once both signs have a template.
                    if (normalComponent != null && negativeComponent != null) break;
                }
                // When no requester is left alive, returning here builds nothing and leaves the
                // entry in meshRequests.
                if (normalComponent == null && negativeComponent == null) return;

                if (normalComponent != null)
                {
                    addMeshToCache(normalComponent, meshId, verts, indices, normals, texCoords, texCoords2, meshParams);
                }
                if (negativeComponent != null)
                {
                    addMeshToCache(negativeComponent, meshId, verts, indices, normals, texCoords, texCoords2, meshParams);
                }

                foreach (var meshInstance in requesters)   // assign this mesh to all requesters
                {
                    if (meshInstance != null)
                    {
                        // Assignment happens later through the scheduled task, one task per live
                        // requester, not inside this lock.
                        SceneManager.ScheduleTask(new UpdateMeshInstanceWithMeshTask(meshId, meshInstance));
                    }
                }


                // Once removed, a later addMesh for the same id finds no list for it.
                meshRequests.Remove(meshId);
            }
        }
    }

}
