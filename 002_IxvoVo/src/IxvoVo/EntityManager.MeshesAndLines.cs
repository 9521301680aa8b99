/*
 * Turns incoming scene data into Unity objects on the EntityManager. It attaches cached meshes to
 * mesh instances and gives them colliders, chaperone fade boxes and floor sound volumes. It also
 * builds textures and sprites for waiting requesters, draws line, circle, arc and polyline
 * primitives through one FastLineRenderer child per layer id, places entities and lights from 3x4
 * row-major matrices, and keeps a highlight clone for each hand. Meshes are cached in two
 * dictionaries keyed by mesh id, Meshes and NegativeMeshes, and assignMeshToMeshInstance mirrors
 * one into the other when only one variant exists. Textures, Entities, Layers and Lights are
 * locked on themselves while addTexture, UpdateEntityLines, updateEntityTransforms,
 * updateLayerInfo and updateLight work on them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.IxvoVo.Scripts.Messaging.Command.Invokeable;
using Assets.IxvoVo.Scripts.Utilities;
using IxvoVo;
using UnityEngine.Networking;
using Assets.IxvoVo.Scripts.Camera;
using UnityEngine.PostProcessing;
using NAudio.Utils;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, CameraCallbackObject
    {

        #region Internal Functions

        /// <summary>
        /// Finishes a mesh instance once its mesh is set. The EntityComponent is read from the
        /// immediate parent only, so the instance must sit directly under its entity object; with
        /// none there the method returns at once. The meshParams values are cast straight to bool
        /// or float, so each key that is present must hold that boxed type.
        /// </summary>
        internal void addCollidersToMeshInstance(GameObject meshInstance)
        {
            EntityComponent entityComponent = meshInstance.transform.parent.gameObject.GetComponent<EntityComponent>();

            if (entityComponent == null)
            {
                return;
            }
            MeshFilter meshFilter = meshInstance.GetComponent<MeshFilter>();

            MeshComponent meshComponent = meshInstance.GetComponent<MeshComponent>();

            // Only a mesh that GameObjectUtilities.hasNonZeroVolume accepts gets a MeshCollider.
            // Flat or empty meshes are logged and skip collider setup, but the entity is still
            // marked as having received meshes further down.
            if (GameObjectUtilities.hasNonZeroVolume(meshFilter, meshComponent))
            {
                // An existing MeshCollider is reused, so repeated calls for the same instance do
                // not stack colliders; sharedMesh is reassigned so the collider follows the mesh
                // now in the filter.
                MeshCollider collider = meshInstance.GetComponent<MeshCollider>();
                if (collider == null)
                {
                    collider = meshInstance.AddComponent<MeshCollider>();
                }
                collider.sharedMesh = meshFilter.sharedMesh;

                // A DraggableComponent anywhere up the hierarchy adds a Rigidbody that is
                // kinematic and ignores gravity. The object is then moved through its transform
                // rather than by the physics simulation.
                if (meshInstance.GetComponentInParent<DraggableComponent>() != null)
                {
                    Rigidbody rigidbody = meshInstance.GetComponent<Rigidbody>();
                    if (rigidbody == null)
                    {
                        rigidbody = meshInstance.AddComponent<Rigidbody>();
                    }
                    rigidbody.useGravity = false;
                    rigidbody.isKinematic = true;
                }
            }
            else
            {
                Debug.LogError("This mesh has no area / volume: " + meshInstance.name + " of " + meshInstance.transform.parent.name + " ");
            }

            // Set whether or not the mesh had volume, before the chaperone, floor and completion
            // steps below run.
            entityComponent.receivedMeshes = true;

            // A stage or world chaperone gets an extra BoxCollider, grown on each axis by twice
            // FADE_MAX_DISTANCE divided by the mesh scale on that axis, because the box size is in
            // local units. Example: FADE_MAX_DISTANCE 0.5 and scale.x 2 add 0.5*2/2 = 0.5 local
            // units on x, which is 1 world unit, 0.5 on each side.
            if (meshComponent.meshParams.ContainsKey(MeshConstants.IS_STAGE_CHAPERONE) && (bool)meshComponent.meshParams[MeshConstants.IS_STAGE_CHAPERONE]
                    || meshComponent.meshParams.ContainsKey(MeshConstants.IS_WORLD_CHAPERONE) && (bool)meshComponent.meshParams[MeshConstants.IS_WORLD_CHAPERONE])
            {
                // Unity fits a newly added BoxCollider to the bounds of the object's mesh, so the
                // sizes read here are the mesh extents before the fade margin is added.
                BoxCollider boxCollider = meshInstance.AddComponent<BoxCollider>();
                float chaperoneSizeX = boxCollider.size.x;
                float chaperoneSizeY = boxCollider.size.y;
                float chaperoneSizeZ = boxCollider.size.z;

                chaperoneSizeX += (float)meshComponent.meshParams[MeshConstants.FADE_MAX_DISTANCE] * 2f / meshComponent.scale.x;
                chaperoneSizeY += (float)meshComponent.meshParams[MeshConstants.FADE_MAX_DISTANCE] * 2f / meshComponent.scale.y;
                chaperoneSizeZ += (float)meshComponent.meshParams[MeshConstants.FADE_MAX_DISTANCE] * 2f / meshComponent.scale.z;
                boxCollider.size = new Vector3(chaperoneSizeX, chaperoneSizeY, chaperoneSizeZ);

        		ChaperoneListener chaperoneListener = meshInstance.GetComponent<ChaperoneListener>();
                if (chaperoneListener == null)
                {
        		    chaperoneListener = meshInstance.AddComponent<ChaperoneListener>();
                }
                // The fade distance is handed over squared, so 0.5 becomes 0.25. The velocity
                // threshold is copied unchanged.
                chaperoneListener.maxDistanceSqr = (float)meshComponent.meshParams[MeshConstants.FADE_MAX_DISTANCE] * (float)meshComponent.meshParams[MeshConstants.FADE_MAX_DISTANCE];
                chaperoneListener.velocityPerSecondThreshold = (float)meshComponent.meshParams[MeshConstants.CHAPERONE_VELOCITY_THRESHOLD];

                // Only a stage chaperone carries its entity's id; a world chaperone gets -1.
                if (meshComponent.meshParams.ContainsKey(MeshConstants.IS_STAGE_CHAPERONE) && (bool)meshComponent.meshParams[MeshConstants.IS_STAGE_CHAPERONE])
                {
                    chaperoneListener.myStageId = entityComponent.Id;
                }
                else
                {
                    chaperoneListener.myStageId = -1;
                }

                // Chaperone meshes cast no shadows and move to the layer named "Chaperone", which
                // must exist in the project's layer settings.
                meshInstance.GetComponent<Renderer>().shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                meshInstance.layer = LayerMask.NameToLayer("Chaperone");
        	}

            // A floor flagged FLOOR_INSIDE gets a single InteriorSoundVolume. Any other floor
            // removes the component and sets the static InteriorSoundVolume.isInside to false;
            // because the flag lives on the type, this affects every volume.
            if (meshComponent.meshParams.ContainsKey(MeshConstants.IS_FLOOR) && (bool)meshComponent.meshParams[MeshConstants.IS_FLOOR])
            {
                if(meshComponent.meshParams.ContainsKey(MeshConstants.FLOOR_INSIDE) && (bool)meshComponent.meshParams[MeshConstants.FLOOR_INSIDE])
                {
                    if (meshInstance.GetComponent<InteriorSoundVolume>() == null)
                    {
                        meshInstance.AddComponent<InteriorSoundVolume>();
                    }
                    Debug.Log("Creating an InteriorSoundVolume");
                }
                else
                {
                    InteriorSoundVolume.isInside = false;
                    InteriorSoundVolume iv = meshInstance.GetComponent<InteriorSoundVolume>();
                    if (iv != null)
                    {
                        Debug.Log("Destroying an InteriorSoundVolume");
                        Destroy(iv);
                    }
                }
            }

            // Completion step for the entity once all its meshes are in. Every MeshComponent under
            // the entity is checked for a see-through material, and one match marks the whole
            // entity transparent. Example: "ice_back_painted_glass" contains "glass" but is
            // excluded, so it stays opaque, while "ice_matte_with_alpha" sets transparent.
            if (entityComponent.hasAllMeshes())
            {
                bool transparent = false;
                MeshComponent[] meshComponents = entityComponent.GetComponentsInChildren<MeshComponent>();
                for (int loop = 0; loop < meshComponents.Length; loop++)
                {
                    if (meshComponents[loop].materialKey.Contains("glass"))
                    {
                        if (!meshComponents[loop].materialKey.Contains("ice_back_painted_glass"))
                        {
                            transparent = true;
                        }
                    }
                    else if (meshComponents[loop].materialKey.Contains("ice_chaperone"))
                    {
                        transparent = true;
                    }
                    else if (meshComponents[loop].materialKey.Contains("ice_matte_with_alpha"))
                    {
                        transparent = true;
                    }
                }
                // setupOcclusion gets a single flag for the whole entity, not one per mesh.
                entityComponent.setupOcclusion(transparent);

                // Only the first InteractiveObjectBehavior found under the entity restores its
                // claimed objects.
                InteractiveObjectBehavior iob = entityComponent.GetComponentInChildren<InteractiveObjectBehavior>();
                if (iob != null)
                {
                    iob.restoreClaimedObjects();
                }

                // If the entity has a stored selection, two UpdateSelectionCommandTasks are queued
                // in this order, first with false and then with true as the second argument. Both
                // use the stored bounds and the stored forceDrawBoundingBox flag.
                if (selectedEntityShapes.ContainsKey(entityComponent.Id))
                {
                    SelectedEntity def = selectedEntityShapes[entityComponent.Id];
                    SceneManager.ScheduleTask(new UpdateSelectionCommandTask(entityComponent.Id, false, def.bbMin, def.bbMax, true, null, def.forceDrawBoundingBox));
                    SceneManager.ScheduleTask(new UpdateSelectionCommandTask(entityComponent.Id, true, def.bbMin, def.bbMax, true, null, def.forceDrawBoundingBox));
                }
            }
        }

        /// <summary>
        /// Puts the cached mesh for meshId into the instance's MeshFilter. negativeScale on the
        /// MeshComponent picks NegativeMeshes, otherwise Meshes. Returns true only when that
        /// variant exists or could be made; it returns false for a null instance or when neither
        /// dictionary holds the id.
        /// </summary>
        internal bool assignMeshToMeshInstance(long meshId, GameObject meshInstance)
        {
            Boolean foundMesh = false;
            if (meshInstance != null)
            {
                MeshComponent meshComponent = meshInstance.GetComponent<MeshComponent>();
                // When only the other variant is cached, it is mirrored into the missing
                // dictionary first. Example: mesh 7 is only in Meshes and a negatively scaled
                // instance asks for it, so NegativeMeshes[7] is built and then assigned. When both
                // variants are missing, nothing is created and the method returns false.
                if (meshComponent.negativeScale && !NegativeMeshes.ContainsKey(meshId) && Meshes.ContainsKey(meshId))
                {
                    copyNegateAndAddMesh(Meshes[meshId], meshId, NegativeMeshes, meshComponent.negativeScale, meshComponent.negateScale);
                }
                else if (!meshComponent.negativeScale && !Meshes.ContainsKey(meshId) && NegativeMeshes.ContainsKey(meshId))
                {
                    copyNegateAndAddMesh(NegativeMeshes[meshId], meshId, Meshes, meshComponent.negativeScale, meshComponent.negateScale);
                }

                if ((meshComponent.negativeScale && NegativeMeshes.ContainsKey(meshId)) || (!meshComponent.negativeScale && Meshes.ContainsKey(meshId)))
                {
                    MeshFilter meshFilter = meshInstance.GetComponent<MeshFilter>();
                    var rendere = meshInstance.GetComponent<MeshRenderer>();
                    // A missing MeshFilter is taken to mean the MeshRenderer is missing too, so
                    // both are added. An instance that already has a filter keeps whatever
                    // renderer it has, which may be none.
                    if (meshFilter == null)
                    {
                        meshFilter = meshInstance.AddComponent<MeshFilter>();
                        rendere = meshInstance.AddComponent<MeshRenderer>();
                    }
                    if (rendere != null)
                    {
                        meshComponent = meshInstance.GetComponent<MeshComponent>();
                        if (meshComponent != null)
                        {
                            // Shadows are turned off only when CAST_SHADOWS is present and false;
                            // a missing key leaves the renderer's default.
                            if (meshComponent.meshParams.ContainsKey(MeshConstants.CAST_SHADOWS) && !(bool)meshComponent.meshParams[MeshConstants.CAST_SHADOWS])
                            {
                                rendere.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                            }
                        }
                    }

                    Mesh mesh;
                    if (meshComponent.negativeScale)
                    {
                        mesh = NegativeMeshes[meshId].mesh;
                    }
                    else
                    {
                        mesh = Meshes[meshId].mesh;
                    }
                    // Assigned through sharedMesh, so every instance with the same id and sign
                    // uses one Mesh object. Its vertex count goes to SceneAnalyzer in the first
                    // argument, while mirrored copies report theirs in the second.
                    meshFilter.sharedMesh = mesh;
                    SceneAnalyzer.Instance.addVertices(mesh.vertexCount, 0);

                    // This flag is set on each success and is not cleared anywhere in this method.
                    successfullyAddedOneMesh = true;

                    // Entity-level hooks run only for a parented instance, and the parent is
                    // expected to carry an EntityComponent.
                    if (meshInstance.transform.parent != null)
                    {
                        EntityComponent eg = meshInstance.transform.parent.gameObject.GetComponent<EntityComponent>();
                        eg.ModifyMesh(meshInstance);
                        eg.AddAutoLODs(meshId, meshInstance);
                    }
                    foundMesh = true;
                }
            }
            return foundMesh;
        }

        /// <summary>
        /// Builds the mirrored variant of a cached mesh. Vertices and normals are converted from
        /// the source's sign and scale to the destination's through
        /// ConversionUtilities.negateVectors. Triangle indices go through negateIndices, because a
        /// mirror reverses triangle winding. UVs are copied unchanged and the mesh is named after
        /// its id. Dictionary.Add throws if the id is already present, so callers must check first,
        /// as assignMeshToMeshInstance does.
        /// </summary>
        void copyNegateAndAddMesh(MeshAndScale sourceMesh, long meshId, Dictionary<long, MeshAndScale> MeshesCache, bool destNegative, Vector3 destNegativeScale)
        {
            Mesh mesh = new Mesh();
            mesh.name = "" + meshId;
            // The source index format is copied, so a mesh with more than 65535 vertices keeps
            // 32-bit indices.
            mesh.indexFormat = sourceMesh.mesh.indexFormat;
            Vector3[] verticiesSrc = sourceMesh.mesh.vertices;
            int[] trianglesSrc = sourceMesh.mesh.triangles;
            Vector3[] normalsSrc = sourceMesh.mesh.normals;

            mesh.vertices = ConversionUtilities.negateVectors(verticiesSrc, sourceMesh.negative, sourceMesh.negativeScale, destNegative, destNegativeScale);
            mesh.triangles = ConversionUtilities.negateIndices(trianglesSrc);
            mesh.uv = sourceMesh.mesh.uv;
            mesh.normals = ConversionUtilities.negateVectors(normalsSrc, sourceMesh.negative, sourceMesh.negativeScale, destNegative, destNegativeScale);

            MeshesCache.Add(meshId, new MeshAndScale(mesh, destNegativeScale, destNegative));
            SceneAnalyzer.Instance.addVertices(0, mesh.vertexCount);
        }

        /// <summary>
        /// Builds a texture once per id, and repeated ids are ignored under the lock. Each call
        /// first pushes SafeTimeToRender one second past Time.time. The very first texture also
        /// hides the loading indicator, unless the client connects directly to ICE, and tells the
        /// windowed AR UI the scene is partly ready.
        /// </summary>
        internal void addTexture(long textureId, int numMipMaps, int width, int height, byte[] data, bool[] applicableMaps)
        {

            if (recordMessageTimingStatistics)
            {
                messageTimingStatistics.Add("addTexture: " + textureId + "\t" + DateTime.Now.ToString("HH:mm:ss.fff"));
            }
            SafeTimeToRender = Time.time + 1f;
            if (!SceneManager.Instance.receivedAnyTexture)
            {
                if (!Settings.connectDirectlyToICE)
                {
                    SceneManager.Instance.HideLoadingIndicator();
                }
                SceneManager.Instance.receivedAnyTexture = true;
                if (ClientChooser.isWindowedARClient())
                {
                    MobileUIRootActions.Instance.ScenePartiallyReady();
                }
            }
            lock (Textures)
            {
                if (!Textures.ContainsKey(textureId))
                {
                    Boolean convertToAlpha = false;
                    // Alpha conversion is chosen only by whether the id is listed in
                    // TexturesToConvertToAlpha.
                    if (TexturesToConvertToAlpha.ContainsKey(textureId))
                    {
                        convertToAlpha = true;
                    }

                    Texture2D texture = GameObjectUtilities.buildTexture(numMipMaps, width, height, data, convertToAlpha);
                    Textures.Add(textureId, texture);

                    // Every entity waiting on this id gets an UpdateEntityTextureTask carrying
                    // this call's applicableMaps. The request list is then dropped, so a later
                    // call does not notify them again.
                    if (textureRequests.ContainsKey(textureId))
                    {
                        foreach (string entityId in textureRequests[textureId])
                        {
                            SceneManager.ScheduleTask(new UpdateEntityTextureTask(entityId, textureId, applicableMaps));
                        }
                        textureRequests.Remove(textureId);
                    }

                    // For icon requesters, any older sprite for the id is replaced by one covering
                    // the whole texture, with a centre pivot and 100 pixels per unit. Example: a
                    // 256x128 texture gives a sprite 2.56 by 1.28 units.
                    if (iconRequests.ContainsKey(textureId))
                    {
                        if (Sprites.ContainsKey(textureId))
                        {
                            Sprites.Remove(textureId);
                        }
                        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f), 100);
                        Sprites.Add(textureId, sprite);
                        foreach (SpriteRequester sr in iconRequests[textureId])
                        {
                            sr.updateSprite(sprite);
                        }
                        iconRequests.Remove(textureId);
                    }
                }
            }
        }

        internal Boolean hasTexture(long textureId)
        {
            // Reads Textures without taking the lock that addTexture holds.
            return Textures.ContainsKey(textureId);
        }

        /// <summary>
        /// Rebuilds the line graphics of an entity that already exists in Entities; an unknown id
        /// is only logged. The entity is detached while lines are added and then reattached under
        /// the ICE entities root with worldPositionStays false, so its local transform values are
        /// kept. Each primitive is drawn into the FastLineRenderer child for its layer id, and each
        /// layer seen is collected for the transparency pass at the end.
        /// </summary>
        internal void UpdateEntityLines(long id, List<Primitive> primitives)
        {
            EntityComponent entity = null;
            lock (Entities)
            {
                if (Entities.ContainsKey(id))
                {
                    entity = Entities[id];
                }
                if (entity != null)
                {
                    entity.Id = id;
                    entity.name = "Lines Entity " + id;
                    // A hidden entity is deactivated but still rebuilt, so its lines are ready
                    // when it is shown.
                    if (hiddenEntities.Contains(id))
                    {
                        entity.gameObject.SetActive(false);
                    }
                    entity.transform.parent = null;
                    HashSet<string> layerIDs = new HashSet<string>();

                    // reset existing fast line renderer, otherwise lines/circles may be added to a previous batch instead
                    // of a new fast line renderer for another layer
                    ResetFastLineRenderers(entity);

                    foreach (Primitive primitive in primitives)
                    {
                        DigitalRuby.FastLineRenderer.FastLineRenderer fastLineRenderer = GetFastLineRendererForPrimitive(entity, primitive);

                        layerIDs.Add(primitive.layerID);

                        DigitalRuby.FastLineRenderer.FastLineRendererProperties props = new DigitalRuby.FastLineRenderer.FastLineRendererProperties();
                        // Colour components are expected in 0..1 and are scaled to bytes: three
                        // components give an opaque colour, four include alpha, and any other
                        // count gives white. Example: {0.5, 1, 0} becomes (127, 255, 0, 255),
                        // because 127.5 is truncated by the cast.
                        switch (primitive.color.Length)
                        {
                            case 3:
                                props.Color = new Color32((byte)(primitive.color[0] * 255), (byte)(primitive.color[1] * 255), (byte)(primitive.color[2] * 255), 255);
                                break;
                            case 4:
                                props.Color = new Color32((byte)(primitive.color[0] * 255), (byte)(primitive.color[1] * 255), (byte)(primitive.color[2] * 255), (byte)(primitive.color[3] * 255));
                                break;
                            default:
                                props.Color = new Color32(255, 255, 255, 255);
                                break;
                        }
                        // The radius is fixed at 0.04, while the pixel width comes from the
                        // primitive.
                        props.Radius = 0.04f;
                        props.LinePixelWidth = primitive.lineWidth;

                        // Types are compared exactly, so a subclass of one of these primitive
                        // types matches no branch and adds no lines.
                        if (primitive.GetType() == typeof(LinePrimitive))
                        {
                            LinePrimitive lines = (LinePrimitive)primitive;
                            // Start and end points are paired by index, so endPoints must have at
                            // least as many entries as startPoints.
                            for (int loop = 0; loop < lines.startPoints.Count; loop++)
                            {
                                props.Start = lines.startPoints[loop];
                                props.End = lines.endPoints[loop];

                                fastLineRenderer.AddLine(props, false, false);
                            }
                        }
                        else if (primitive.GetType() == typeof(CirclePrimitive))
                        {
                            CirclePrimitive circles = (CirclePrimitive)primitive;
                            for (int loop = 0; loop < circles.centers.Count; loop++)
                            {
                                // Each circle uses 36 segments, one per 10 degrees, around
                                // Vector3.up, so it lies flat in the horizontal plane.
                                fastLineRenderer.AppendCircle(props, circles.centers[loop], circles.radii[loop], 36, Vector3.up, 0);
                            }
                        }
                        else if (primitive.GetType() == typeof(ArcPrimitive))
                        {

                            ArcPrimitive arcs = (ArcPrimitive)primitive;
                            for (int loop = 0; loop < arcs.centers.Count; loop++)
                            {
                                float startAngle = arcs.startAngles[loop];
                                float endAngle = arcs.endAngles[loop];
                                // An end angle below the start wraps forward by 360 degrees, and
                                // the arc gets one segment per 5 degrees, at least 1. Example:
                                // start 350 and end 20 become 350 to 380, a 30 degree span with 6
                                // segments; a 3 degree span gives 0.6, which is raised to 1.
                                if (endAngle < startAngle)
                                {
                                    endAngle += 360;
                                }
                                int segments = (int)Math.Max(1, Math.Abs(endAngle - startAngle) / 5);
                                fastLineRenderer.AppendArc(props, arcs.centers[loop], arcs.radii[loop], startAngle, endAngle, segments, Vector3.up, false, 0);
                            }
                        }
                        else if (primitive.GetType() == typeof(Line2DAtHeightPrimitive))
                        {
                            Line2DAtHeightPrimitive lines2d = (Line2DAtHeightPrimitive)primitive;
                            // Each list is read two points at a time as start and end, so it must
                            // hold an even number of points. The map key replaces the y of both
                            // points.
                            foreach (float height in lines2d.heightToLineMap.Keys)
                            {
                                List<Vector3> points = lines2d.heightToLineMap[height];
                                for (int loop = 0; loop < points.Count; loop += 2)
                                {
                                    props.Start = points[loop];
                                    props.Start.y = height;
                                    props.End = points[loop + 1];
                                    props.End.y = height;

                                    fastLineRenderer.AddLine(props, false, false);
                                }
                            }
                        }
                        else if (primitive.GetType() == typeof(PolyLinePrimitive))
                        {
                            PolyLinePrimitive polylines = (PolyLinePrimitive)primitive;
                            foreach (List<Vector3> points in polylines.lines)
                            {
                                // A polyline of n points gives n-1 segments, so a list of zero or
                                // one point draws nothing.
                                for (int loop = 0; loop < points.Count - 1; loop++)
                                {
                                    props.Start = points[loop];
                                    props.End = points[loop + 1];

                                    fastLineRenderer.AddLine(props, false, false);
                                }
                            }
                        }

                        // Apply runs once per primitive, after all of that primitive's lines have
                        // been added.
                        fastLineRenderer.Apply();
                    }
                    // Transparency is refreshed for every layer the primitives used and then for
                    // the entity's own LayerID, once it is back under the root.
                    entity.transform.SetParent(getIceEntitiesRootObject().transform, false);
                    foreach (string layerID in layerIDs)
                    {
                        UpdateLayerTransparency(entity, layerID);
                    }
                    if (entity.LayerID != null)
                    {
                        UpdateLayerTransparency(entity, entity.LayerID);
                    }
                }
                else
                {
                    Debug.LogError("UpdateEntityLines call with entity id not existing in Entities.  How did we get here?");
                }
            }
        }

        /// <summary>
        /// Resets every FastLineRenderer child, including inactive ones, because
        /// GetComponentsInChildren is passed true.
        /// </summary>
        private void ResetFastLineRenderers(EntityComponent entity)
        {
            DigitalRuby.FastLineRenderer.FastLineRenderer[] fastLineRenderers = entity.gameObject.GetComponentsInChildren<DigitalRuby.FastLineRenderer.FastLineRenderer>(true);
            foreach (DigitalRuby.FastLineRenderer.FastLineRenderer renderer in fastLineRenderers)
            {
                renderer.Reset();
            }
        }

        /// <summary>
        /// Returns the child renderer whose LayerID equals the primitive's layer id, where two null
        /// ids also count as a match. Otherwise it creates a new one from FastLineRendererPrefab.
        /// The search includes inactive children, so each entity keeps one renderer per layer id
        /// across rebuilds.
        /// </summary>
        private DigitalRuby.FastLineRenderer.FastLineRenderer GetFastLineRendererForPrimitive(EntityComponent entity, Primitive primitive)
        {
            DigitalRuby.FastLineRenderer.FastLineRenderer fastLineRenderer = null;
            DigitalRuby.FastLineRenderer.FastLineRenderer[] fastLineRenderers = entity.gameObject.GetComponentsInChildren<DigitalRuby.FastLineRenderer.FastLineRenderer>(true);
            foreach (DigitalRuby.FastLineRenderer.FastLineRenderer renderer in fastLineRenderers)
            {
                // && binds tighter than ||, so this reads as "both null, or a non-null renderer id
                // equal to the primitive's".
                if (renderer.LayerID == null && primitive.layerID == null || (renderer.LayerID != null && renderer.LayerID.Equals(primitive.layerID)))
                {
                    // layer ids match, use this fast line renderer
                    fastLineRenderer = renderer;
                    // A matching renderer is reclaimed from any pending destruction before it is
                    // reused.
                    ReclaimGameObjectMarkedForDestruction(renderer.gameObject);
                    break;
                }
            }
            if (fastLineRenderer == null)
            {
                DigitalRuby.FastLineRenderer.FastLineRenderer prefabRenderer = FastLineRendererPrefab.GetComponent<DigitalRuby.FastLineRenderer.FastLineRenderer>();
                fastLineRenderer = DigitalRuby.FastLineRenderer.FastLineRenderer.CreateWithParent(entity.gameObject, prefabRenderer);
                // The colour is clamped in place, which also changes the primitive's own colour
                // that UpdateEntityLines then reads. A 3-component colour gets an opaque tint.
                primitive.color[0] = Mathf.Min(Mathf.Max(primitive.color[0], 0), 1);
                primitive.color[1] = Mathf.Min(Mathf.Max(primitive.color[1], 0), 1);
                primitive.color[2] = Mathf.Min(Mathf.Max(primitive.color[2], 0), 1);
                if (primitive.color.Length > 3)
                {
                    primitive.color[3] = Mathf.Min(Mathf.Max(primitive.color[3], 0), 1);
                }
                // Uses an alpha of 255 when the colour has only three components. The tint is set
                // only when the renderer is created, so a later colour change on the same layer
                // does not change it.
                fastLineRenderer.TintColor = new Color32((byte)(primitive.color[0] * 255), (byte)(primitive.color[1] * 255), (byte)(primitive.color[2] * 255), primitive.color.Length > 3 ? (byte)(primitive.color[3] * 255) : (byte)255);
                fastLineRenderer.LayerID = primitive.layerID;
            }
            return fastLineRenderer;
        }

        /// <summary>
        /// Applies a 12-value row-major matrix to an entity: three rows of four values, with the
        /// bottom row fixed at (0,0,0,1). The matrix is split into position, scale and rotation by
        /// TransformationUtilities and then applied; an unknown id is ignored. The matrix must hold
        /// at least 12 entries.
        /// </summary>
        internal void updateEntityTransforms(long id, int index, double[] matrix)
        {
            lock (Entities)
            {
                if (Entities.ContainsKey(id))
                {
                    EntityComponent tc = Entities[id];
                    Matrix4x4 m = new Matrix4x4();
                    m.SetRow(0, new Vector4((float)matrix[0], (float)matrix[1], (float)matrix[2], (float)matrix[3]));
                    m.SetRow(1, new Vector4((float)matrix[4], (float)matrix[5], (float)matrix[6], (float)matrix[7]));
                    m.SetRow(2, new Vector4((float)matrix[8], (float)matrix[9], (float)matrix[10], (float)matrix[11]));
                    m.SetRow(3, new Vector4(0, 0, 0, 1));
                    Vector3 position;
                    Vector3 scale;
                    Vector3 rotation;
                    TransformationUtilities.evaluateMatrix(m, out position, out scale, out rotation);
                    TransformationUtilities.setTransformFromVectors(tc.gameObject.transform, position, scale, rotation);
                }
            }
        }

        /// <summary>
        /// Only queues the update in transformsToUpdate; this method does not touch any transform.
        /// </summary>
        public void updateGroupTransform(long groupId, Vector3 position, Quaternion rotation)
        {
            transformsToUpdate.Add(new TransformUpdateInfo(groupId, position, rotation));
        }

        /// <summary>
        /// Creates or updates the named layer's transparency, pushes the value to every entity,
        /// then asks the camera for a CTAA refresh. The two locks are taken one after the other,
        /// not nested.
        /// </summary>
        public void updateLayerInfo(string layerName, float transparencyValue)
        {
            lock (Layers)
            {
                if (Layers.ContainsKey(layerName))
                {
                    Layers[layerName].SetTransparency(transparencyValue);
                }
                else
                {
                    Layers.Add(layerName, new IceLayer(layerName, transparencyValue));
                }
            }
            lock (Entities)
            {
                foreach (EntityComponent entity in Entities.Values)
                {
                    entity.UpdateTransparency(layerName, transparencyValue);
                }
            }
            if (MoveCamera.Instance != null)
            {
                MoveCamera.Instance.ForceCTAARefresh();
            }
        }

        /// <summary>
        /// Clears the right-hand highlight and highlights the entity as the right hand. Because
        /// that also clears currentHighlightedObjectRH, highlighting the same entity again passes
        /// the same-object check in highlightGameObject and builds a fresh clone.
        /// </summary>
        public void highlightEntity(long entityID)
        {
            DestroyCurrentHighlightClone(true);
            if (Entities.ContainsKey(entityID))
            {
                EntityComponent entity = Entities[entityID];
                highlightGameObject(entity.gameObject, true);
            }
        }

        /// <summary>
        /// Highlights by cloning the whole object into the given hand's slot. Nothing happens for
        /// null or for the object already highlighted in that hand. The clone and each of its
        /// renderers go to "Ignore Raycast", so rays pass through to the original, and only the
        /// clone root loses its InteractiveObjectBehavior.
        /// </summary>
        public void highlightGameObject(GameObject gameObject, Boolean isRight)
        {
            if (gameObject != null && ((isRight && currentHighlightedObjectRH != gameObject) || (!isRight && currentHighlightedObjectLH != gameObject)))
            {
                DestroyCurrentHighlightClone(isRight);
                GameObject handleableGameObject = gameObject;
                GameObject highlightGameObject = GameObject.Instantiate(gameObject);
                if (isRight)
                {
                    currentHighlightedObjectRH = handleableGameObject;
                }
                else
                {
                    currentHighlightedObjectLH = handleableGameObject;
                }
                if (isRight)
                {
                    currentHighlightedObjectRHClone = highlightGameObject;
                }
                else
                {
                    currentHighlightedObjectLHClone = highlightGameObject;
                }
                highlightGameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                InteractiveObjectBehavior iob = highlightGameObject.GetComponent<InteractiveObjectBehavior>();
                if (iob != null)
                {
                    Destroy(iob);
                }
                highlightGameObject.transform.position = handleableGameObject.transform.position;
                highlightGameObject.transform.rotation = handleableGameObject.transform.rotation;

                // Each renderer swaps to the ice_highlight_v2 material but keeps its old main
                // texture. Reading renderer.material gives each renderer its own material
                // instance, so the original object's materials are untouched.
                MeshRenderer[] rendererArray = highlightGameObject.GetComponentsInChildren<MeshRenderer>();
                if (rendererArray != null)
                {
                    for (int i = 0; i < rendererArray.Length; i++)
                    {
                        MeshRenderer renderer = rendererArray[i];
                        Texture texture = renderer.material.mainTexture;
                        renderer.material = Resources.Load(String.Format("Materials/{0}", "ice_highlight_v2"), typeof(Material)) as Material;
                        renderer.material.SetTexture("_MainTex", texture);
                        renderer.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                    }
                }
            }
        }

        /// <summary>
        /// Removes the given hand's highlight clone. The "__Destroy__" suffix marks a clone already
        /// passed to Destroy, which Unity carries out later in the frame, so the same clone is not
        /// destroyed twice. The hand's highlighted-object reference is cleared in every case, even
        /// when there was no clone.
        /// </summary>
        public void DestroyCurrentHighlightClone(Boolean isRight)
        {
            if ((isRight && currentHighlightedObjectRHClone != null) || (!isRight && currentHighlightedObjectLHClone != null))
            {
                if ((isRight && !currentHighlightedObjectRHClone.name.EndsWith("__Destroy__")) || (!isRight && !currentHighlightedObjectLHClone.name.EndsWith("__Destroy__")))
                {
                    if (isRight)
                    {
                        currentHighlightedObjectRHClone.name += "__Destroy__";
                        Destroy(currentHighlightedObjectRHClone);
                        currentHighlightedObjectRHClone = null;
                    }
                    else
                    {
                        currentHighlightedObjectLHClone.name += "__Destroy__";
                        Destroy(currentHighlightedObjectLHClone);
                        currentHighlightedObjectLHClone = null;
                    }
                }
            }

            if (isRight)
            {
                currentHighlightedObjectRH = null;
            }
            else
            {
                currentHighlightedObjectLH = null;
            }
        }

        /// <summary>
        /// Creates or updates a Unity light from a parameter array indexed by LightParameters. The
        /// array is changed in place, so the caller sees slot 0 rewritten when an area disc becomes
        /// a point light.
        /// </summary>
        internal void updateLight(long id, int lightMask, double[] matrix, double[] parameters)
        {

            lock (Lights)
            {
                // Area disc cases: a grid disc outside capture mode returns before anything is
                // created; a grid disc in capture mode becomes a point light; a non-grid disc in
                // capture mode becomes a point light; a non-grid disc outside capture mode stays
                // an area disc.
                if (parameters[0] == (double)LightMask.LIGHT_AREA_DISC)
                {
                    bool convert = false;
                    if (parameters[(int)LightParameters.GRID] != 0)
                    {
                        if (!Settings.captureInGameMode)
                        {
                            return;
                        }
                        convert = true;
                    }
                    else
                    {
                        if (Settings.captureInGameMode)
                        {
                            convert = true;
                        }
                    }
                    if (convert)
                    {
                        parameters[0] = (double)LightMask.LIGHT_POINT;
                    }
                }

                bool convertedToDirectional = false;
                bool grid = false;
                // The length check lets shorter arrays count as non-grid.
                if (parameters.Length > (int)LightParameters.GRID && parameters[(int)LightParameters.GRID] != 0)
                {
                    grid = true;
                }

                // create it
                IceLight iceLight;
                // An existing light is reused, otherwise CreateLight builds one. Grid lights are
                // also recorded in GridLights, once per id.
                if (Lights.ContainsKey(id))
                {
                    iceLight = Lights[id];
                }
                else
                {
                    iceLight = CreateLight(id, grid);
                }

                if (grid && !GridLights.ContainsKey(id))
                {
                    GridLights.Add(id, iceLight);
                }

                Light light = iceLight.light;
                // Uniform lights are forced to per-pixel. Non-uniform lights are per-pixel only on
                // a windowed client without intelWarning, and per-vertex otherwise.
                iceLight.isUniform = (parameters[(int)LightParameters.UNIFORM] == 0) ? false : true;
                if (iceLight.isUniform)
                {
                    iceLight.light.renderMode = LightRenderMode.ForcePixel;
                }
                else
                {
                    if (ClientChooser.isWindowedClient() && !ClientChooser.intelWarning)
                    {
                        iceLight.light.renderMode = LightRenderMode.ForcePixel;
                    }
                    else
                    {
                        iceLight.light.renderMode = LightRenderMode.ForceVertex;
                    }
                }
                Matrix4x4 m = new Matrix4x4();
                m.SetRow(0, new Vector4((float)matrix[0], (float)matrix[1], (float)matrix[2], (float)matrix[3]));
                m.SetRow(1, new Vector4((float)matrix[4], (float)matrix[5], (float)matrix[6], (float)matrix[7]));
                m.SetRow(2, new Vector4((float)matrix[8], (float)matrix[9], (float)matrix[10], (float)matrix[11]));
                m.SetRow(3, new Vector4(0, 0, 0, 1));
                Vector3 position;
                Vector3 scale;
                Vector3 rotation;
                TransformationUtilities.evaluateMatrix(m, out position, out scale, out rotation);
                TransformationUtilities.setTransformFromVectors(light.gameObject.transform, position, scale, rotation);

                // enable lights and shadows
                bool lightsEnabled = (parameters[(int)LightParameters.ENABLED] == 0) ? false : true;
                bool castShadows = (parameters[(int)LightParameters.CAST_SHADOWS] == 0) ? false : true;

                // For lights other than ambient, Unity shadows stay off on the light itself.
                // Shadow casters are instead registered once in LightsWithShadows and
                // lightCellRoot, and updateLightsWithShadows is flagged. An ambient light, which
                // becomes directional below, leaves that set and casts soft shadows directly when
                // asked.
                if (parameters[(int)LightParameters.LIGHT_TYPE] != (int)LightMask.LIGHT_AMBIENT)
                {
                    light.shadows = LightShadows.None;

                    if (castShadows)
                    {
                        if (!LightsWithShadows.ContainsKey(id))
                        {
                            LightsWithShadows.Add(id, iceLight);
                            lightCellRoot.insert(iceLight);
                        }
                        updateLightsWithShadows = true;
                    }
                    else
                    {
                        removeLightWithShadows(id, iceLight);
                    }
                }
                else
                {
                    removeLightWithShadows(id, iceLight);
                    light.shadows = (castShadows) ? LightShadows.Soft : LightShadows.None;
                }

                // The shadow near plane is 1% of the range, so a range of 20 gives 0.2. A disabled
                // light gets intensity 0 but is not turned off here.
                light.range = (float)parameters[(int)LightParameters.ATTENUATION_RANGE];
                light.shadowNearPlane = light.range / 100;
                light.intensity = (lightsEnabled) ? (float)parameters[(int)LightParameters.INTENSITY] : 0;

                // Uniform lights get three times the intensity and 1.5 times the range; the near
                // plane was already set from the unscaled range. Otherwise point and spot lights
                // above 1 keep half of the excess. Example: 3 becomes (3-1)*0.5+1 = 2.
                if (parameters[(int)LightParameters.UNIFORM] != 0)
                {
                    light.intensity *= 3f;
                    light.range *= 1.5f;
                }
                else if (light.intensity > 1)
                {
                    if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_POINT)
                    {
                        light.intensity = (light.intensity - 1) * 0.5f + 1;
                    }
                    else if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_SPOT)
                    {
                        light.intensity = (light.intensity - 1) * 0.5f + 1;
                    }
                }

                // On WMR clients a uniform light is marked for disabling and recorded in
                // uniformLights, with its id mapped to itself.
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
                {
                    if (parameters[(int)LightParameters.UNIFORM] != 0)
                    {
                        convertedToDirectional = true;

                        if (!uniformLights.ContainsKey(id))
                        {
                            uniformLights.Add(id, id);
                        }
                    }
                }

                light.color = new Color((float)parameters[(int)LightParameters.RED], (float)parameters[(int)LightParameters.GREEN], (float)parameters[(int)LightParameters.BLUE], 1f);
                if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_POINT)
                {
                    light.type = LightType.Point;
                }
                else if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_SPOT)
                {
                    light.type = LightType.Spot;
                    light.spotAngle = (float)parameters[(int)LightParameters.SPOT_CUTOFF_ANGLE];

                    // The direction is converted from ICE to Unity axes and then passed to LookAt
                    // as a world point, so the light turns to face that point. Detaching with
                    // worldPositionStays false makes the local position act as the world position
                    // during LookAt. Reattaching with false keeps the resulting rotation as the
                    // local rotation, so the parent's transform plays no part in the aim.
                    Vector3 direction = new Vector3((float)parameters[(int)LightParameters.DIRECTION_X], (float)parameters[(int)LightParameters.DIRECTION_Y], (float)parameters[(int)LightParameters.DIRECTION_Z]);
                    TransformationUtilities.transformICEToUnity(ref direction);

                    Transform parentTransform = light.transform.parent;

                    light.transform.SetParent(null, false);
                    light.gameObject.transform.LookAt(direction);

                    light.transform.SetParent(parentTransform, false);

                    // a low default bias makes spot shadows flicker
                    light.shadowBias = 0.001f;
                }
                else if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_AMBIENT)
                {
                    light.type = LightType.Directional;

                    // Same detach, LookAt and reattach steps as the spot branch, here for the
                    // directional light made from an ambient one.
                    Vector3 directionalLightAt = new Vector3((float)parameters[(int)LightParameters.DIRECTION_X], (float)parameters[(int)LightParameters.DIRECTION_Y], (float)parameters[(int)LightParameters.DIRECTION_Z]);
                    TransformationUtilities.transformICEToUnity(ref directionalLightAt);

                    Transform parentTransform = light.transform.parent;

                    light.transform.SetParent(null, false);
                    light.gameObject.transform.LookAt(directionalLightAt);

                    light.transform.SetParent(parentTransform, false);
                }
                else if (parameters[(int)LightParameters.LIGHT_TYPE] == (int)LightMask.LIGHT_AREA_DISC)
                {
                    light.type = LightType.Area;
                }

                // With style CLASSIC only uniform lights stay on, and with REVEAL only non-uniform
                // ones. The light is disabled but stays registered.
                if(RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.CLASSIC && !iceLight.isUniform)
                {
                    convertedToDirectional = true;
                }
                if (RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.REVEAL && iceLight.isUniform)
                {
                    convertedToDirectional = true;
                }

                // Disabling goes through light.enabled; the light stays in Lights and in any
                // shadow or grid registries.
                if (convertedToDirectional)
                {
                    light.enabled = false;
                }

                // Only an enabled light with a positive period pulses. It is registered once in
                // AnimatingLights and gets the new period, a random phase between 0 and 1, and the
                // final scaled intensity as its peak. A light that stops pulsing is removed from
                // the set.
                if (light.enabled && parameters[(int)LightParameters.PULSING_PERIOD] > 0)
                {
                    IceLight pulsingLight = null;
                    if (!AnimatingLights.ContainsKey(id))
                    {
                        pulsingLight = iceLight;
                        AnimatingLights.Add(id, pulsingLight);
                    }
                    else
                    {
                        pulsingLight = AnimatingLights[id];
                    }
                    pulsingLight.pulsePeriod = (float)parameters[(int)LightParameters.PULSING_PERIOD];
                    pulsingLight.randomStart = UnityEngine.Random.Range(0f, 1f);
                    pulsingLight.maxIntensity = light.intensity;
                }
                else
                {
                    if (AnimatingLights.ContainsKey(id))
                    {
                        AnimatingLights.Remove(id);
                    }
                }
            }
        }

        #endregion
    }

}
