/*
 * Keeps the viewer's scene in step with host messages: debug text, selection boxes, interactive
 * objects, and entity meshes with their materials and textures. Each debug setter stores one field
 * and rebuilds one text block. Selection and mesh updates run under the Entities lock. Mesh and
 * texture lookups either use what the caches already hold, or queue the waiting object and ask the
 * host once per id; addTexture serves the texture queue. Host data arrive as Z-up x, z, y arrays
 * and 3x4 row-major matrices, which are converted before Unity transforms are set.
 */
using System;
using System.Collections.Generic;
using Assets.IxvoVo.Scripts.Camera;
using UnityEngine;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {
        internal GameObject mainUniversalCamera;
        private Dictionary<long, double[]> lastReflectionProbesRequested = new Dictionary<long, double[]>();

        /// <summary>
        /// Each debug setter stores one field and rebuilds the whole text, so the panel always
        /// shows the latest value of every field.
        /// </summary>
        internal void updateDebugMessage(string message)
        {
            floatingDebugMessage = message;
            updateFloatingDebugText();
        }

        internal void updateDebugCommandName(string commandName)
        {
            floatingDebugCommandName = commandName;
            updateFloatingDebugText();
        }

        internal void updateDebugIsLoading(string isLoading)
        {
            floatingDebugIsLoading = isLoading;
            updateFloatingDebugText();
        }

        internal void updateDebugTasksCount(string tasksCount)
        {
            floatingDebugTasksCount = tasksCount;
            updateFloatingDebugText();
        }

        /// <summary>
        /// Keeps the last few signals, the oldest overwritten first.
        /// </summary>
        internal void updateDebugIceSignal(string signal)
        {
            // Example with three slots and index 2: the signal goes into slot 2, and the index
            // wraps to (2 + 1) % 3 = 0, so the next signal overwrites slot 0.
            floatingDebugIceSignal[floatingDebugIceSignalIndex] = signal;
            floatingDebugIceSignalIndex = (floatingDebugIceSignalIndex + 1) % floatingDebugIceSignal.Length;
            updateFloatingDebugText();
        }

        private void updateFloatingDebugText()
        {
            // Without a text component the fields still update, so a later setter call shows them
            // all at once.
            if (floatingDebugText != null)
            {
                // Lines come in this order: message, command, tasks count, loading state, then the
                // signal slots in array order. Once the index has wrapped, that order is no longer
                // oldest first, and null slots join as empty lines.
                floatingDebugText.text = floatingDebugMessage + "\n" + floatingDebugCommandName + "\n" + floatingDebugTasksCount + "\n"
                    + floatingDebugIsLoading + "\n" + string.Join("\n", floatingDebugIceSignal);
            }
        }

        /// <summary>
        /// The game objects of the selected entities that are in the scene.
        /// </summary>
        public List<GameObject> GetSelectedEntities()
        {
            List<GameObject> selected = new List<GameObject>();
            // The selection is read under the Entities lock, the same lock updateSelection holds
            // while it changes selectedEntityShapes.
            lock (Entities)
            {
                foreach (long id in selectedEntityShapes.Keys)
                {
                    // Ids still selected but gone from Entities, or mapped to null, are skipped,
                    // so the list can be shorter than the selection.
                    if (Entities.ContainsKey(id) && Entities[id] != null)
                    {
                        selected.Add(Entities[id].gameObject);
                    }
                }
            }
            return selected;
        }

        /// <summary>
        /// Drops the selection of one entity; its drawn box is destroyed when it is marked for
        /// destruction.
        /// </summary>
        internal void DestroySelectedEntity(long id)
        {
            // Unknown ids are ignored, so dropping a selection twice does nothing.
            if (!selectedEntityShapes.ContainsKey(id))
            {
                return;
            }
            SelectedEntity selected = selectedEntityShapes[id];
            // Unmarked entries are only removed from the map; their objects stay in the scene.
            if (selected.markToDestroy)
            {
                // The frame, the extra bounding box and the axes are destroyed together; any that
                // were never made are null and skipped.
                foreach (GameObject go in new GameObject[] { selected.gameObject, selected.additionalBoundingBoxGameObject, selected.axes })
                {
                    if (go != null)
                    {
                        Destroy(go);
                    }
                }
            }
            selectedEntityShapes.Remove(id);
        }

        /// <summary>
        /// value true selects the entity and, when asked to, draws its bounding box (bbMin/bbMax,
        /// Z up, in the entities' space); value false drops the selection.
        /// </summary>
        internal void updateSelection(long id, bool value, double[] bbMin, double[] bbMax, bool drawSelectionBox, double[] entityWorldMat, bool forceDrawBoundingBox)
        {
            // The lock is held for the whole update, so GetSelectedEntities never sees the map
            // half changed.
            lock (Entities)
            {
                // Any old entry is always marked and dropped first, so reselecting replaces the
                // box rather than stacking a second one, and deselecting removes it.
                if (selectedEntityShapes.ContainsKey(id))
                {
                    selectedEntityShapes[id].markToDestroy = true;
                    DestroySelectedEntity(id);
                }
                if (!value)
                {
                    return;
                }
                SelectedEntity selected = new SelectedEntity();
                selected.bbMin = bbMin;
                selected.bbMax = bbMax;
                selected.forceDrawBoundingBox = forceDrawBoundingBox;
                // A box is drawn only when one is asked for and both bounds are given; otherwise
                // the selection is still recorded, with no object but with its bounds.
                if ((drawSelectionBox || forceDrawBoundingBox) && bbMin != null && bbMax != null)
                {
                    Vector3 min = floatArrayToVector(floatArrayFromDouble(bbMin));
                    Vector3 max = floatArrayToVector(floatArrayFromDouble(bbMax));
                    // The box is drawn in the entity's frame, which the world matrix places as UP_ENT_TRANS places the entity.
                    GameObject frame = new GameObject("Selection " + id);
                    // Parenting with worldPositionStays false makes the frame's later transform
                    // relative to the entities root rather than to world space.
                    frame.transform.SetParent(getIceEntitiesRootObject().transform, false);
                    if (entityWorldMat != null)
                    {
                        setTransformFromMatrix(frame.transform, entityWorldMat);
                    }
                    GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
                    box.name = "Selection box";
                    // The primitive comes with a collider; removing it keeps the highlight box
                    // from being hit where colliders serve for pointing.
                    Collider collider = box.GetComponent<Collider>();
                    if (collider != null)
                    {
                        Destroy(collider);
                    }
                    box.transform.SetParent(frame.transform, false);
                    // A cube primitive is one unit across, so centre and size map straight over.
                    // Example: host min 0,0,0 and max 2,4,1 become Unity 0,0,0 and 2,1,4, giving
                    // centre 1,0.5,2 and scale 2,1,4.
                    box.transform.localPosition = (min + max) / 2;
                    box.transform.localScale = max - min;
                    // The highlight material is loaded once and kept for all later boxes.
                    if (selectedMaterial == null)
                    {
                        selectedMaterial = Resources.Load("Materials/ice_highlight_v2", typeof(Material)) as Material;
                    }
                    box.GetComponent<MeshRenderer>().sharedMaterial = selectedMaterial;
                    selected.gameObject = frame;
                }
                // The entry is stored even with no box, so the id still counts as selected.
                selectedEntityShapes[id] = selected;
            }
        }

        /// <summary>
        /// The matrix is read row-major as 12 values (3x4). The bottom row is fixed to 0,0,0,1, so
        /// any projective part is dropped.
        /// </summary>
        private static void setTransformFromMatrix(Transform transform, double[] matrix)
        {
            // Example: 1,0,0,5, 0,1,0,6, 0,0,1,7 is identity rotation and scale with translation
            // 5,6,7 in the last column. At least 12 values are read.
            Matrix4x4 m = new Matrix4x4();
            m.SetRow(0, new Vector4((float)matrix[0], (float)matrix[1], (float)matrix[2], (float)matrix[3]));
            m.SetRow(1, new Vector4((float)matrix[4], (float)matrix[5], (float)matrix[6], (float)matrix[7]));
            m.SetRow(2, new Vector4((float)matrix[8], (float)matrix[9], (float)matrix[10], (float)matrix[11]));
            m.SetRow(3, new Vector4(0, 0, 0, 1));
            Vector3 position;
            Vector3 scale;
            Vector3 rotation;
            // The matrix is split into position, scale and rotation vectors and applied through
            // those, not set as a raw matrix.
            TransformationUtilities.evaluateMatrix(m, out position, out scale, out rotation);
            TransformationUtilities.setTransformFromVectors(transform, position, scale, rotation);
        }

        /// <summary>
        /// Host arrays are x, z, y (Z up); the vector is Unity's x, y, z.
        /// </summary>
        private static Vector3 floatArrayToVector(float[] values)
        {
            // Example: 1,2,3 becomes (1,3,2). The array needs at least three values; any extra
            // values are ignored.
            return new Vector3(values[0], values[2], values[1]);
        }

        /// <summary>
        /// Each element is narrowed to float and the length is kept; large or very precise values
        /// lose precision.
        /// </summary>
        private static float[] floatArrayFromDouble(double[] values)
        {
            float[] result = new float[values.Length];
            for (int i = 0; i < values.Length; i++)
            {
                result[i] = (float)values[i];
            }
            return result;
        }

        /// <summary>
        /// Gives an object a box collider, so that it can be pointed at, unless it has a collider
        /// already (on itself, or with includeChildren anywhere below it).
        /// </summary>
        private void potentiallyAddCollider(GameObject go, bool includeChildren)
        {
            // GetComponentInChildren also checks the object itself and skips inactive children by
            // default, so a collider on an inactive child does not stop a new one from being
            // added.
            Collider existing = includeChildren ? go.GetComponentInChildren<Collider>() : go.GetComponent<Collider>();
            if (existing == null)
            {
                go.AddComponent<BoxCollider>();
            }
        }

        /// <summary>
        /// Layers stays locked while the transparency is read; a layer id not in Layers leaves the
        /// entity unchanged.
        /// </summary>
        private void UpdateLayerTransparency(EntityComponent entity, string layerID)
        {
            lock (Layers)
            {
                if (Layers.ContainsKey(layerID))
                {
                    entity.UpdateTransparency(layerID, Layers[layerID].Transparency);
                }
            }
        }

        internal bool AreAnyMeshOrTextureRequestsOutstanding()
        {
            // meshRequests is locked before textureRequests; code that takes both must keep this
            // order, so that two threads never each hold one and wait for the other.
            lock (meshRequests)
            {
                lock (textureRequests)
                {
                    return meshRequests.Count > 0 || textureRequests.Count > 0;
                }
            }
        }

        internal static AdditionalTextureType additionalTextureTypeStringToType(string type)
        {
            AdditionalTextureType result;
            // Matching ignores case, and text naming no member, null or empty included, gives
            // Default. Enum.TryParse also accepts numeric text, so a number can yield a value
            // outside the named members.
            return Enum.TryParse(type, true, out result) ? result : AdditionalTextureType.Default;
        }

        /// <summary>
        /// Makes an object interactive for an action sent by the host. Using it sends the command
        /// and action back to the host (pass-through; children of an articulated object add their
        /// turn). It is registered as "tokens[1]:index:entityId", the key the host's ANIMATE
        /// messages look up; a finish's object (CHANGE FINISH) also goes into the finish palette's list.
        /// </summary>
        private AttachActionResult AddInteractiveBehavior(long entityId, string command, string action, string[] tokens, GameObject interactive, GameObject applyTo, Collider collider, int index, bool passThrough, float rotation)
        {
            if (collider == null)
            {
                // With no collider passed, the first one on the object or below it is used, which
                // may be null.
                collider = interactive.GetComponentInChildren<Collider>();
            }
            InteractiveObject interactiveObject = new InteractiveObject(index, interactive, collider, null, action, tokens);
            interactiveObject.command = command;
            interactiveObject.applyTo(applyTo);
            // Example: second token T, index 2 and entity 17 give the key T:2:17; with a single
            // token, tokens[0] takes its place. tokens needs at least one element.
            interactiveObject.key = (tokens.Length > 1 ? tokens[1] : tokens[0]) + ":" + index + ":" + entityId;
            interactiveObject.addInteractionTriggerType(getValueOfToken(tokens, "interaction"), InteractiveObject.InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute);
            // The branches are exclusive. A motion light also fires on head contact and gets only
            // the motion light handler; any other object gets the plain or the articulating
            // handler, as passThrough chooses.
            if (tokens[0].Equals(MOTION_LIGHT))
            {
                interactiveObject.addInteractionTriggerType(InteractiveObject.InteractiveTriggerTypeEnum.HeadTouchesColliderToExecute);
                interactiveObject.InteractiveObjectEventHandler += HandleMotionLightEvent;
            }
            else if (passThrough)
            {
                interactiveObject.InteractiveObjectEventHandler += HandlePassThroughAction;
            }
            else
            {
                interactiveObject.InteractiveObjectEventHandler += HandleArticulatingPassThroughAction;
                // Movement is set up now only for articulating objects with a nonzero rotation;
                // with a rotation of 0 the handler alone is attached.
                if (rotation != 0)
                {
                    HandleArticulatingMovement(interactiveObject, interactive, true, rotation);
                }
            }
            InteractiveObjectRegistry.registerInteractiveObject(interactiveObject.key, interactiveObject);
            if (tokens[0].Equals(CHANGE_FINISH))
            {
                UserInteractionManager.Instance.addToFinishMenu(interactiveObject);
            }
            // The result is always success; no branch here fails.
            return AttachActionResult.Succes;
        }

        /// <summary>
        /// Puts one mesh of an entity in place (an entity in no group goes under the entities root):
        /// the mesh instance (one child per meshIndex) gets
        /// its transform from the 3x4 matrix, its materials through the entity's mesh data
        /// processor, its texture (or a request for it), and its mesh from the cache or from a
        /// request to the host.
        /// </summary>
        internal void UpdateEntityWithMesh(long id, long meshId, int meshIndex, float[] matrix, float[] color, string material, long textureId, string additionalTextures, string geometryClasses, Dictionary<string, object> meshParams)
        {
            // Every mesh update restarts the idle timer and moves the safe-to-render time to one
            // second after now.
            timeSinceLastMessage.Restart();
            SafeTimeToRender = Time.time + 1.0f;
            lock (Entities)
            {
                // The entity must already exist; an unknown or null id is logged and the mesh is
                // dropped.
                if (!Entities.ContainsKey(id) || Entities[id] == null)
                {
                    Debug.LogError("UpdateEntityWithMesh call with entity id " + id + " not existing in Entities.");
                    return;
                }
                EntityComponent entity = Entities[id];
                if (entity.transform.parent == null)
                {
                    entity.transform.SetParent(getIceEntitiesRootObject().transform, false);
                }
                string childName = "Mesh " + meshIndex;
                // Children are named by meshIndex, so a later update with the same index reuses
                // the child instead of adding one; a child already marked for destruction is
                // reclaimed first.
                Transform existing = entity.transform.Find(childName);
                GameObject child = existing != null ? existing.gameObject : new GameObject(childName);
                if (existing != null && IsMarkedForDestruction(child))
                {
                    ReclaimGameObjectMarkedForDestruction(child);
                }
                child.transform.SetParent(entity.transform, false);

                // This is the same 3x4 row-major layout as setTransformFromMatrix, already in
                // floats; at least 12 values are read.
                Matrix4x4 m = new Matrix4x4();
                m.SetRow(0, new Vector4(matrix[0], matrix[1], matrix[2], matrix[3]));
                m.SetRow(1, new Vector4(matrix[4], matrix[5], matrix[6], matrix[7]));
                m.SetRow(2, new Vector4(matrix[8], matrix[9], matrix[10], matrix[11]));
                m.SetRow(3, new Vector4(0, 0, 0, 1));
                Vector3 position, rotation, scale, negateScale;
                bool negativeScale;
                // This decomposition also reports a negative scale and its correction vector, and
                // the mesh component keeps both.
                TransformationUtilities.evaluateMatrix(m, out position, out rotation, out scale, out negativeScale, out negateScale);
                TransformationUtilities.setTransformFromVectors(child.transform, position, rotation, scale);

                // The processor type named in meshParams is used when it is registered; a missing
                // key or an unknown type falls back to the default processor, which must be
                // registered.
                string processorType = meshParams.ContainsKey(MeshConstants.MESH_DATA_PROCESSOR_TYPE) ? (string)meshParams[MeshConstants.MESH_DATA_PROCESSOR_TYPE] : MeshConstants.DEFAULT_DATA_PROCESSOR;
                EntityMeshDataProcessor processor = EntityMeshDataProcessors.ContainsKey(processorType) ? EntityMeshDataProcessors[processorType] : EntityMeshDataProcessors[MeshConstants.DEFAULT_DATA_PROCESSOR];
                MeshComponent meshComponent = processor.GetOrCreateMeshComponent(meshParams, entity, child);
                meshComponent.meshId = meshId;
                meshComponent.meshParams = meshParams;
                meshComponent.negativeScale = negativeScale;
                meshComponent.negateScale = negateScale;
                meshComponent.scale = scale;
                // A colour with three values gets alpha 1; fewer than three values throws.
                meshComponent.albedo = new Color(color[0], color[1], color[2], color.Length > 3 ? color[3] : 1f);
                string albedoString = string.Join(",", color);
                meshComponent.Material = processor.GetMaterial(meshParams, entity, child, material);
                string classicMaterial = null;
                RenderingManager.Instance.getClassicMaterial(meshComponent.Material, textureId, albedoString, ref classicMaterial);
                meshComponent.classicMaterial = classicMaterial;
                // The keys join material, texture id, colour text and additional textures, so
                // meshes that differ in any of these get separate keys. Example: material M,
                // texture 5, colour 1,0.5,0.2 and no extras give M_5_1,0.5,0.2_.
                meshComponent.materialKey = meshComponent.Material + "_" + textureId + "_" + albedoString + "_" + additionalTextures;
                meshComponent.classicMaterialKey = classicMaterial + "_" + textureId + "_" + albedoString + "_" + additionalTextures;

                // The filter and renderer are added only when missing, so reused children keep
                // theirs.
                if (child.GetComponent<MeshFilter>() == null)
                {
                    child.AddComponent<MeshFilter>();
                }
                MeshRenderer meshRenderer = child.GetComponent<MeshRenderer>();
                if (meshRenderer == null)
                {
                    meshRenderer = child.AddComponent<MeshRenderer>();
                }

                // additionalTextures: "type:textureId:strength" entries separated by ','.
                Dictionary<AdditionalTextureType, AdditionalTextureTransferData> additionalTexturesData = new Dictionary<AdditionalTextureType, AdditionalTextureTransferData>();
                if (!string.IsNullOrEmpty(additionalTextures))
                {
                    // Example: "X:42:0.5,Y:7" gives texture 42 at strength 0.5 and texture 7 at
                    // strength 1. Entries with fewer than two parts are skipped, and a later entry
                    // of the same type replaces an earlier one. A malformed id or strength throws;
                    // strength is read in invariant culture.
                    foreach (string entry in additionalTextures.Split(','))
                    {
                        string[] parts = entry.Split(':');
                        if (parts.Length >= 2)
                        {
                            float strength = parts.Length > 2 ? float.Parse(parts[2], System.Globalization.CultureInfo.InvariantCulture) : 1f;
                            additionalTexturesData[additionalTextureTypeStringToType(parts[0])] = new AdditionalTextureTransferData(long.Parse(parts[1]), strength);
                        }
                    }
                }
                // The processor runs with the parsed additional textures before ignoreTexture is
                // read below.
                processor.ProcessMeshParams(meshParams, entity, child, meshComponent, meshRenderer, additionalTexturesData);

                // textureId -1 requests no base texture; additional textures are requested
                // whatever ignoreTexture says.
                if (textureId != -1 && !meshComponent.ignoreTexture)
                {
                    requestTextureForMaterials(textureId, AdditionalTextureType.Default, meshComponent);
                }
                foreach (KeyValuePair<AdditionalTextureType, AdditionalTextureTransferData> pair in additionalTexturesData)
                {
                    requestTextureForMaterials(pair.Value.textureId, pair.Key, meshComponent);
                }

                lock (Meshes)
                {
                    // A mesh already cached in Meshes or NegativeMeshes is assigned at once, and
                    // colliders are added only when that assignment succeeds.
                    if (Meshes.ContainsKey(meshId) || NegativeMeshes.ContainsKey(meshId))
                    {
                        if (assignMeshToMeshInstance(meshId, child))
                        {
                            addCollidersToMeshInstance(child);
                        }
                    }
                    else
                    {
                        lock (meshRequests)
                        {
                            // Only the first waiter for a mesh id creates the list and schedules
                            // the host request; later children join the same list, so the mesh is
                            // asked for once.
                            if (!meshRequests.ContainsKey(meshId))
                            {
                                meshRequests.Add(meshId, new List<GameObject>());
                                SceneManager.Instance.ScheduleRequestMeshInvoker(meshId);
                            }
                            meshRequests[meshId].Add(child);
                        }
                    }
                }
                // Layer transparency is applied last, after the materials are set.
                if (entity.LayerID != null)
                {
                    UpdateLayerTransparency(entity, entity.LayerID);
                }
            }
        }

        /// <summary>
        /// Stores a texture from the viewer's own resources under the host's id and serves the
        /// materials waiting for it.
        /// </summary>
        internal void addTexture(long textureId, string name)
        {
            // The name is looked up as a Resources path; a missing resource is logged and nothing
            // is stored.
            Texture2D texture = Resources.Load(name, typeof(Texture2D)) as Texture2D;
            if (texture == null)
            {
                Debug.Log("Missing texture resource: " + name);
                return;
            }
            lock (Textures)
            {
                // A texture already stored under this id is kept, and the call returns without
                // serving pending requests.
                if (Textures.ContainsKey(textureId))
                {
                    return;
                }
                Textures.Add(textureId, texture);
                if (textureRequests.ContainsKey(textureId))
                {
                    // There is one flag per texture type with only Default set, so every waiting
                    // material key receives the texture as its base map.
                    bool[] applicableMaps = new bool[Enum.GetNames(typeof(AdditionalTextureType)).Length];
                    applicableMaps[(int)AdditionalTextureType.Default] = true;
                    foreach (string materialKey in textureRequests[textureId])
                    {
                        SceneManager.ScheduleTask(new UpdateEntityTextureTask(materialKey, textureId, applicableMaps));
                    }
                    // Later calls for this id find it in Textures and are assigned directly.
                    textureRequests.Remove(textureId);
                }
            }
        }

        /// <summary>
        /// Puts the texture on both material variants of the mesh, or queues them until the
        /// texture arrives (the first wait for a texture asks the host for it).
        /// </summary>
        private void requestTextureForMaterials(long textureId, AdditionalTextureType type, MeshComponent meshComponent)
        {
            // There is one flag per texture type with only the requested type set, so the texture
            // lands in that map slot alone.
            bool[] applicableMaps = new bool[Enum.GetNames(typeof(AdditionalTextureType)).Length];
            applicableMaps[(int)type] = true;
            lock (Textures)
            {
                if (Textures.ContainsKey(textureId))
                {
                    // Both the normal and the classic material keys get the texture, so both
                    // variants carry it.
                    assignTextureToMaterial(textureId, meshComponent.materialKey, applicableMaps);
                    assignTextureToMaterial(textureId, meshComponent.classicMaterialKey, applicableMaps);
                    return;
                }
                lock (textureRequests)
                {
                    // Only the first waiter for an id schedules the host request. Later callers
                    // just add their keys, which can repeat when one mesh asks twice.
                    bool first = !textureRequests.ContainsKey(textureId);
                    if (first)
                    {
                        textureRequests.Add(textureId, new List<string>());
                    }
                    textureRequests[textureId].Add(meshComponent.materialKey);
                    textureRequests[textureId].Add(meshComponent.classicMaterialKey);
                    if (first)
                    {
                        SceneManager.Instance.ScheduleRequestTextureInvoker(textureId);
                    }
                }
            }
        }
    }
}
