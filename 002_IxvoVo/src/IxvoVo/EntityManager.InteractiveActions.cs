/*
 * Queues textual entity actions and applies them to scene objects, one per consumer call.
 * addToInteractiveUpdateQueue appends a parsed command under a lock on updateInteractiveQueue.
 * consumeUpdateInteractiveObjects takes the head of that queue only when no scene is loading and
 * the camera is idle, runs attachActionToObject, and puts the command back at the tail when the
 * result is not Succes. attachActionToObject splits the action on semicolons and picks a branch
 * from the first field: rendering settings, transform or material animations, state changes on
 * registered interactive objects, or swapping in a replacement object. SetupReplacingObject then
 * poses, scales and equips that replacement. The consumer takes the queue lock before the Entities
 * lock; the producer never holds both at once.
 */
using Assets.IxvoVo.Scripts.Camera;
using System;
using System.Collections.Generic;
using System.IO;
using Unity.SharpZipLib.Zip;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;
using static Assets.IxvoVo.Scripts.Camera.CameraCallbackObject;
using AmbientOcclusion = UnityEngine.Rendering.PostProcessing.AmbientOcclusion;

namespace IxvoVo
{
    public partial class EntityManager : MonoBehaviour, Assets.IxvoVo.Scripts.Camera.CameraCallbackObject
    {
        /// <summary>
        /// Adds the given entity&action to updateInteractiveQueue:
        /// </summary>
        /// <param name="entityId"></param>
        /// <param name="action"></param>
        /// <param name="addOnlyIfPresent"></param>
        private void addToInteractiveUpdateQueue(string entityId, string action, bool addOnlyIfPresent = false)
        {
            // Int64.Parse throws on a non-numeric id, so a bad id fails here and nothing is
            // queued. For example "2553" becomes 2553.
            GenericCommand_struct command = new GenericCommand_struct();
            command.entityId = Int64.Parse(entityId);
            command.action = action;

            // With addOnlyIfPresent false the command is queued even for an entity that is not in
            // Entities yet. The consumer keeps rotating such a command until the entity appears.
            var hasEntity = true;
            if (addOnlyIfPresent)
            {
                hasEntity = false;
                // Entities is locked only for the membership test and is released before the queue
                // lock is taken, so this method never holds both locks.
                lock (Entities)
                {
                    if (Entities.ContainsKey(command.entityId))
                    {
                        hasEntity = true;
                    }
                }
            }
            if (hasEntity)
            {
                // The queue is shared with consumeUpdateInteractiveObjects, so every change to it
                // happens under this lock. Nothing filters duplicates: the same entity and action
                // queued twice is applied twice.
                lock (updateInteractiveQueue)
                {
                    updateInteractiveQueue.Add(command);
                }
            }
        }

        /// <summary>
        /// Consumes the update interactive objects.
        /// </summary>
        private void consumeUpdateInteractiveObjects()
        {
            // Count is read outside the lock only as a cheap early exit. Processing waits while a
            // scene loads or while the camera is being interacted with. A null MoveCamera instance
            // counts as not interacting.
            if (updateInteractiveQueue.Count > 0 && !SceneManager.Instance.IsLoading
                && 
                (
                    MoveCamera.Instance == null ||
                    !MoveCamera.Instance.isCameraInteracting()
                )
               )
            {

                // Only the head command is handled per call, so N queued commands need at least N
                // calls. The Entities lock is taken while the queue lock is held, which fixes the
                // lock order as queue first, then Entities.
                lock (updateInteractiveQueue)
                {
                    GenericCommand_struct command = updateInteractiveQueue[0];
                    EntityComponent entity = null;
                    lock (Entities)
                    {
                        if (Entities.ContainsKey(command.entityId))
                        {
                            entity = Entities[command.entityId];
                        }
                        if (entity != null)
                        {
                            AttachActionResult attachActionResult = AttachActionResult.Succes;
                            // When not all of the entity's meshes are ready, the action is not
                            // attempted. The case is reported as BoundingCubeFailed, which sends
                            // it down the retry path below.
                            if (entity.hasAllMeshes())
                            {
                                attachActionResult = this.attachActionToObject(entity, command.entityId, command.action);
                            }
                            else
                            {
                                attachActionResult = AttachActionResult.BoundingCubeFailed;
                            }
                            // This count check guards the RemoveAt. The head entry is removed here
                            // whatever the result, and re-added at the tail if it is retried.
                            if (updateInteractiveQueue.Count > 0)
                            {
                                updateInteractiveQueue.RemoveAt(0);
                                // retry starts true, so every result except Succes puts the
                                // command back. AnimationOrderFailed is retried silently. Every
                                // other failure logs once.
                                bool retry = true;
                                switch (attachActionResult)
                                {
                                    case AttachActionResult.Succes:
                                        retry = false;
                                        break;

                                    case AttachActionResult.AnimationOrderFailed:
                                        break;

                                    default:
                                        // The flag is set on the command before it is re-added, so
                                        // the "meshes not ready" message is logged once per
                                        // command rather than on every retry.
                                        if (!command.entityMeshesNotReadyError)
                                        {
                                            command.entityMeshesNotReadyError = true;
                                            Debug.Log("Entity meshes not ready: " + command.entityId);
                                        }
                                        break;
                                }
                                // Re-adding at the tail lets the commands behind this one run
                                // first. A command that never succeeds keeps cycling through the
                                // queue.
                                if (retry)
                                {
                                    updateInteractiveQueue.Add(command);
                                }
                            }
                        }
                    }
                    // An unknown entity id, whether not created yet or removed, is not dropped.
                    // Its command is moved to the tail and tried again on a later call.
                    if (entity == null)
                    {
                        updateInteractiveQueue.RemoveAt(0);
                        updateInteractiveQueue.Add(command);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the value of a specified token.  Tokens should be in the form TAG = VALUE
        /// </summary>
        /// <returns>The value of token.</returns>
        /// <param name="tokens">Tokens.</param>
        /// <param name="key">Key.</param>
        public static string getValueOfToken(string[] tokens, string key)
        {
            // The scan is linear and matches by prefix, so the first trimmed token that starts
            // with key wins. The token holding the command name is scanned too. For tokens
            // ["PROPERTIES", "limit distance=50"] and key "limit distance", the result is "50".
            for (int i = 0; i < tokens.Length; ++i)
            {
                string token = tokens[i];
                token = token.Trim();
                if (token.StartsWith(key))
                {
                    // Only the first '=' splits the token. When there is no '=', IndexOf gives -1
                    // and the whole trimmed token is returned. Text after '=' is not trimmed, so
                    // "a = 5" yields " 5".
                    int equalPos = token.IndexOf('=');
                    return token.Substring(equalPos + 1);
                }
            }
            // No match gives an empty string, never null, so callers must test Length; a null
            // check alone never catches the missing case.
            return "";
        }

        /// <summary>
        /// Attaches the action to an object.
        /// </summary>
        /// <param name="e">Entity.</param>
        /// <param name="action">Action.</param>
        private AttachActionResult attachActionToObject(EntityComponent e, long entityId, string action)
        {
            // result is only changed by branches that assign it. A branch that does nothing, or an
            // unrecognised command, returns Succes.
            AttachActionResult result = AttachActionResult.Succes;
            // Split keeps empty fields, so every index below is a fixed position in the action
            // string. tokens[0] selects the branch.
            string[] tokens = action.Split(new Char[] { ';' });
            GameObject root = e.gameObject;
            // The entity's own GameObject serves as both parent and root for the
            // AddInteractiveBehavior calls in this method.
            GameObject parent = root;
            if (tokens[0].Equals("PROPERTIES"))
            {
                //PROPERTIES;limit distance=50
                string limitDistanceValue = getValueOfToken(tokens, "limit distance");
                // A non-empty "limit distance" value turns limiting on at that distance. A missing
                // value turns it off, passing 10000 as the distance.
                if (limitDistanceValue != null && limitDistanceValue.Length > 0)
                {
                    float limitDistance = float.Parse(limitDistanceValue);
                    ClientChooser.setupLimitingDistance(true, limitDistance);
                }
                else
                {
                    ClientChooser.setupLimitingDistance(false, 10000f);
                }

            }
            else if (tokens[0].Equals("AO"))
            {
                // The AmbientOcclusion setting of the current post-processing volume is changed in
                // place. The second field is matched case-insensitively, and an unrecognised level
                // leaves quality unchanged. The action needs at least two fields.
                AmbientOcclusion AOscript = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<AmbientOcclusion>();
                if (tokens[1].ToLower().Equals("lowest"))
                {
                    AOscript.quality.Override(AmbientOcclusionQuality.Lowest);
                }
                else if (tokens[1].ToLower().Equals("low"))
                {
                    AOscript.quality.Override(AmbientOcclusionQuality.Low);
                }
                else if (tokens[1].ToLower().Equals("medium"))
                {
                    AOscript.quality.Override(AmbientOcclusionQuality.Medium);
                }
                else if (tokens[1].ToLower().Equals("high"))
                {
                    AOscript.quality.Override(AmbientOcclusionQuality.High);
                }
                else if (tokens[1].ToLower().Equals("ultra"))
                {
                    AOscript.quality.Override(AmbientOcclusionQuality.Ultra);
                }
            }
            else if (tokens[0].Equals(CHANGE_FINISH) ||
                tokens[0].Equals(CHANGE_STYLE) ||
                tokens[0].Equals(ANIMATE_DOOR_BY_HANDLE_STRING) ||
                tokens[0].Equals(ANIMATE_MILLWORK_DOOR) ||
                tokens[0].Equals(ANIMATE_MILLWORK_DRAWER) ||
                tokens[0].Equals(ANIMATE_BY_PATH) ||
                tokens[0].Equals(ANIMATE_BIFOLD) ||
                tokens[0].Equals(REPLACE_OBJECT) ||
                tokens[0].Equals(MOTION_LIGHT) ||
                tokens[0].Equals(ANIMATE_OPACITY) ||
                tokens[0].Equals(LOAD_FILE))
            {
                // Most commands in this group go straight to AddInteractiveBehavior on the entity
                // root, with index 0, the flag true and rotation 0. REPLACE_OBJECT and
                // MOTION_LIGHT do extra work first.
                if (tokens[0].Equals(LOAD_FILE))
                {
                    result = AddInteractiveBehavior(entityId, "", action, tokens, parent, root, null, 0, true, 0f);
                }
                else if (tokens[0].Equals(MOTION_LIGHT))
                {
                    // Only an entity with exactly six children is handled. Each child's
                    // MeshRenderer is fetched without a check and disabled before the behaviour is
                    // added. Any other child count leaves result at Succes with nothing done.
                    if (e.transform.childCount == 6)
                    {
                        for (int i = 0; i < e.transform.childCount; i += 1)
                        {
                            GameObject childGameObject = e.transform.GetChild(i).gameObject;
                            var childMeshRenderer = childGameObject.GetComponent<MeshRenderer>();
                            childMeshRenderer.enabled = false;
                        }

                        result = AddInteractiveBehavior(entityId, "", action, tokens, parent, root, null, 0, true, 0f);
                    }
                }
                else if (tokens[0].Equals(REPLACE_OBJECT))
                {
                    // result starts as failed, so any path below that finds no target returns
                    // ReplaceObjectFailed, and the consumer retries the command later.
                    result = AttachActionResult.ReplaceObjectFailed;
                    GameObject addToChild = null;
                    if (!e.hasIceMatrix)
                    {
                        // Without an ice matrix, the target is a child whose name splits into
                        // exactly three space-separated words with "2" as the second, such as
                        // "Part 2 A". The loop does not stop, so the last matching child wins.
                        int numberOfMeshes = e.gameObject.transform.childCount;
                        for (int i = 0; i < numberOfMeshes; ++i)
                        {
                            Transform transformChild = e.gameObject.transform.GetChild(i);
                            string[] compareTo = transformChild.gameObject.name.Split(new Char[] { ' ' });
                            if (compareTo.Length == 3 && compareTo[1].Equals("2"))
                            {
                                addToChild = transformChild.gameObject;
                            }
                        }
                    }
                    if (e.hasIceMatrix || addToChild != null)
                    {
                        string newObject = getValueOfToken(tokens, "object");
                        // A name found in the item-to-prefab map is loaded from an asset bundle.
                        // Any other name is loaded with Resources.Load from "Prefabs/<name>".
                        bool replaceWithPrefab = AssetBundleLoaderManager.Instance.itemNameToPrefabNameMap.ContainsKey(newObject);
                        int numberActiveObjects = 0, numberInactiveObjects = 0;
                        for (int i = 0; i < e.transform.childCount; ++i)
                        {
                            if (e.transform.GetChild(i).gameObject.activeSelf)
                            {
                                numberActiveObjects++;
                            }
                            else
                            {
                                numberInactiveObjects++;
                            }
                        }

                        // The child count decides what happens. If it equals numberOfMeshes (or
                        // there are zero meshes and no active children), no replacement exists yet
                        // and one is created. If there is exactly one extra child, a previous
                        // replacement is reused. Any other count keeps the failed result. For
                        // example, with numberOfMeshes 3, three children means create and four
                        // means reuse the last child.
                        if (
                            (e.numberOfMeshes == 0 && numberActiveObjects == e.numberOfMeshes)
                            ||
                            (e.transform.childCount == e.numberOfMeshes)
                        )
                        {
                            // Ok, object has been instantiated but has all of its original children (likely) - we will disable all children					
                            if (replaceWithPrefab)
                            {
                                // The original meshes are hidden by disabling their renderers, not
                                // by deactivating them. Children without a MeshRenderer are
                                // skipped.
                                for (int i = 0; i < e.transform.childCount; i += 1)
                                {
                                    GameObject childGameObject = e.transform.GetChild(i).gameObject;
                                    MeshRenderer mr = childGameObject.GetComponent<MeshRenderer>();
                                    if (mr)
                                    {
                                        mr.enabled = false;
                                    }
                                }
                                GameObject replacingObject = null;
                                if (replaceWithPrefab)
                                {
                                    // Succes is reported before the bundle finishes loading, and
                                    // SetupReplacingObject runs later in the callback, so its
                                    // result never reaches the consumer. The callback treats the
                                    // entity's last child as the loaded item. Only this path
                                    // passes addToChild.
                                    result = AttachActionResult.Succes;
                                    AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.GenericItem, newObject, null, e.gameObject,
                                        () =>
                                        {
                                            replacingObject = e.transform.GetChild(e.transform.childCount - 1).gameObject;
                                            SetupReplacingObject(e, entityId, action, tokens, addToChild, Vector3.zero, replacingObject);
                                        });
                                }
                            }
                            else
                            {
                                // In the Resources path the original renderers stay enabled. If no
                                // prefab is found at that path, result stays Succes and nothing is
                                // replaced.
                                result = AttachActionResult.Succes;
                                var parentPath = "Prefabs/" + newObject;
                                GameObject prefab = Resources.Load<GameObject>(parentPath);
                                if (prefab != null)
                                {
                                    GameObject replacingObject = GameObject.Instantiate(prefab, e.transform);
                                    result = SetupReplacingObject(e, entityId, action, tokens, null, Vector3.zero, replacingObject);
                                }
                            }
                        }
                        else if (e.transform.childCount == (e.numberOfMeshes + 1))
                        {
                            // The last child is the replacement from an earlier run. It is
                            // reclaimed if it is marked for destruction, otherwise reactivated.
                            // Then setup runs again with the current tokens.
                            GameObject replacingObject = e.transform.GetChild(e.transform.childCount - 1).gameObject;
                            if (IsMarkedForDestruction(replacingObject))
                            {
                                ReclaimGameObjectMarkedForDestruction(replacingObject);
                            }
                            else
                            {
                                replacingObject.SetActive(true);
                            }
                            result = SetupReplacingObject(e, entityId, action, tokens, null, Vector3.zero, replacingObject);
                        }
                    }
                }
                else
                {
                    result = AddInteractiveBehavior(entityId, "", action, tokens, parent, root, null, 0, true, 0f);
                }
            }
            else if (tokens[0].Equals("ANIMATE MATERIAL OPACITY"))
            {
                // ANIMATE MATERIAL OPACITY;2553;0;1;0.0,255.0
                long itemId = Int64.Parse(tokens[2]);
                // Fields are tokens[2] item id, tokens[3] new state, tokens[4] minimum opacity and
                // tokens[5] maximum opacity. Maximum is parsed first, but the values reach
                // animateMaterial in min, max order.
                int newState = Int32.Parse(tokens[3]);
                float maxOpacity = float.Parse(tokens[5]);
                float minOpacity = float.Parse(tokens[4]);
                animateMaterial(itemId, newState, minOpacity, maxOpacity);
            }
            else if (tokens[0].Equals("ANIMATE SLIDE DOOR") ||
                    tokens[0].Equals("ANIMATE PIVOT DOOR") ||
                    tokens[0].Equals("ANIMATE SLIDE DRAWER") ||
                    tokens[0].Equals("ANIMATE PATH DOOR") ||
                    tokens[0].Equals("ANIMATE BIFOLD DOOR"))
            {
                // Pivot door is the case where none of these four flags is set.
                bool isSliding = tokens[0].Equals("ANIMATE SLIDE DOOR");
                bool isSlidingDrawer = tokens[0].Equals("ANIMATE SLIDE DRAWER");
                bool isPathDoor = tokens[0].Equals("ANIMATE PATH DOOR");
                bool isBifold = tokens[0].Equals("ANIMATE BIFOLD DOOR");

                //ANIMATE SLIDE DOOR;[Entity]objects[Item]13668;0;1;-50,250.5,0;1.5,0.5;Closed,Open
                //ANIMATE PATH DOOR;[Entity]objects[Item]59992;1;0;0.0,900.0,0.0;1.0,1.0;Arc;0.0;-225.0,900.0,-225.0;0.0,900.0,225.0;225.0,900.0,225.0;Pulley Arm,Open
                //ANIMATE PIVOT DOOR;[Entity]objects[Item]13477;0;1;-91.119,-171.625,-200.429;112.248,-80;0.4;0;0;0;Closed,Open

                //ANIMATE BIFOLD DOOR;[Entity]objects[Item]58430;0;1;-80.715,-124.001,-231.824;-107.250,-123.000,231.663;0;0;0;Pulley Arm,Open
                long itemId = Int64.Parse(tokens[2]);
                // Shared layout: tokens[2] item id, tokens[3] target state (0 means closed for
                // logging and sound choice), tokens[4] a comma list whose first three values are
                // the pivot X, Y, Z, tokens[5] speed, tokens[6] a comma list of filter tokens.
                int newState = Int32.Parse(tokens[3]);
                float speed = float.Parse(tokens[5]);
                string[] filterTokens = tokens[6].Split(new Char[] { ',' });
                // Split keeps empty entries, so positions in valueTokens stay fixed, and each
                // branch below reads its own extra values from this list.
                string[] valueTokens = tokens[4].Split(new Char[] { ',' });
                float pivotPositionX = float.Parse(valueTokens[0]);
                float pivotPositionY = float.Parse(valueTokens[1]);
                float pivotPositionZ = float.Parse(valueTokens[2]);

                bool shouldNativeScript = true;
                if (isBifold)
                {
                    Debug.Log("***Animate bifold Door [" + itemId + "] To State: " + newState + " " + (newState == 0 ? "Closed" : "Open"));

                }
                else if (isPathDoor)
                {
                    Debug.Log("***Animate Door along path [" + itemId + "] To State: " + newState + " " + (newState == 0 ? "Closed" : "Open"));
                }
                else
                {
                    Debug.Log("***Animate " + ((isSliding || isSlidingDrawer) ? "Sliding" : "Pivot") + " " + (isSlidingDrawer ? "Drawer" : "Door") + "[" + itemId + "] To State: " + newState + " " + (newState == 0 ? "Closed" : "Open"));
                }

                // For a bifold door, closing (state 0) plays Woosh2 and any other state plays
                // Woosh. The initial SlidingDoorOpen is always overwritten.
                if (isBifold)
                {
                    SoundManager.ClipChoice clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    if (newState == 0)
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh2;
                    }
                    else
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh;
                    }
                    // Values 3, 4, 5 are taken with the last two swapped into Y and Z, the same
                    // swap as the pivot. For example, values 1, 2, 3 give (1, 3, 2).
                    Vector3 translate = new Vector3(float.Parse(valueTokens[3]), float.Parse(valueTokens[5]),
                        float.Parse(valueTokens[4]));

                    // ANIMATE BIFOLD DOOR;[Entity]objects[Item]58430;0;1;-80.715,-124.001,-231.824;;-107.250,-123.000,231.663;0;0;0;Pulley Arm,Open
                    float openTime = float.Parse(valueTokens[6]);
                    // The open, half-rotation and close times travel packed in one Vector3 in that
                    // order. The Y translation from value 9 is negated before use.
                    float closeTime = float.Parse(valueTokens[7]);
                    float durationForHalfRotation = float.Parse(valueTokens[8]);
                    float deprecatedYTranslation = -float.Parse(valueTokens[9]);
                    string followMaterialAnimationId = valueTokens[10];
                    // Value 10 is either "none", which means no linked material animation and
                    // passes -1, or a numeric id. Any other text throws in Int64.Parse.
                    if (followMaterialAnimationId.Equals("none"))
                    {
                        animateTransform(itemId, newState, e, translate, new Vector3(openTime, durationForHalfRotation, closeTime),
                            deprecatedYTranslation, null, AnimateTransformType.AnimateRotationAboutPivot, speed, filterTokens, clipChoice, -1);
                    }
                    else
                    {
                        long animateMaterialId = Int64.Parse(valueTokens[10]);
                        Vector3 animateMaterialAxis = translate;
                        // Only when closing is the pivot, with Y and Z swapped, added to the axis.
                        // For example, translate (1, 3, 2) and pivot X=10, Y=20, Z=30 give (11,
                        // 33, 22); opening uses (1, 3, 2) alone.
                        if (newState == 0)
                        {
                            animateMaterialAxis = translate + new Vector3(pivotPositionX, pivotPositionZ, pivotPositionY);
                        }
                        animateTransform(itemId, newState, e, animateMaterialAxis, new Vector3(openTime, durationForHalfRotation, closeTime),
                            deprecatedYTranslation, null, AnimateTransformType.AnimateRotationAboutPivot, speed, filterTokens, clipChoice, animateMaterialId);
                    }
                }
                else if (isPathDoor)
                {
                    //ANIMATE PATH DOOR;
                    //[Entity]objects[Item]59992; 1; 0;
                    //0.0,900.0,0.0;
                    //1.0,1.0,0;1;Arc;
                    //0.0;-225.0,900.0,-225.0;0.0,900.0,225.0;225.0,900.0,225.0;Pulley Arm,Open

                    SoundManager.ClipChoice clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    // Path doors use the same sound choice as bifold doors: Woosh2 when closing,
                    // Woosh otherwise.
                    if (newState == 0)
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh2;
                    }
                    else
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh;
                    }
                    Vector3 translate = new Vector3(float.Parse(valueTokens[3]), float.Parse(valueTokens[5]),
                        float.Parse(valueTokens[4]));

                    // Values 6, 7, 8 are read as X, Z, Y and handed on as a Vector3 in X, Y, Z
                    // order.
                    float pathScalingX = float.Parse(valueTokens[6]); //scaling value of x and z dimension of the mesh of entity
                    float pathScalingZ = float.Parse(valueTokens[7]);
                    float pathScalingY = float.Parse(valueTokens[8]);//scaling value of Y dimension of the mesh of entity

                    // Value 9 is the angle and value 10 the path type. Only "Arc" starts an
                    // animation. Any other type does nothing and still returns Succes.
                    float angle = float.Parse(valueTokens[9]);
                    if (valueTokens[10].Equals("Arc"))
                    {
                        // The translate and the three path points are mapped from the ICEscapes
                        // origin's local space to world space with TransformPoint, so the origin's
                        // position, rotation and scale all apply. Value 11 is the radius. Values
                        // 12–14, 15–17 and 18–20 are the start, mid and end points, each with Y
                        // and Z swapped.
                        GameObject iceScapesOriginObject = ICEscapesManager.Instance.getIceScapesOriginObject();
                        translate = iceScapesOriginObject.transform.TransformPoint(translate);
                        float radiusArc = float.Parse(valueTokens[11]);
                        Vector3 pathStartPoint = new Vector3(float.Parse(valueTokens[12]), float.Parse(valueTokens[14]), float.Parse(valueTokens[13]));
                        Vector3 pathMidPoint = new Vector3(float.Parse(valueTokens[15]), float.Parse(valueTokens[17]), float.Parse(valueTokens[16]));
                        Vector3 pathEndPoint = new Vector3(float.Parse(valueTokens[18]), float.Parse(valueTokens[20]), float.Parse(valueTokens[19]));
                        pathStartPoint = iceScapesOriginObject.transform.TransformPoint(pathStartPoint);
                        pathMidPoint = iceScapesOriginObject.transform.TransformPoint(pathMidPoint);
                        pathEndPoint = iceScapesOriginObject.transform.TransformPoint(pathEndPoint);

                        // Begin Arc specific
                        AnimatingPathData animatingPathData = new AnimatingPathData();
                        // The points are stored in start, mid, end order. The radius is passed in
                        // the float slot that rotating doors use for their Y translation.
                        animatingPathData.pathType = AnimatingPathType.Arc;
                        animatingPathData.points = new List<Vector3>();
                        animatingPathData.points.Add(pathStartPoint);
                        animatingPathData.points.Add(pathMidPoint);
                        animatingPathData.points.Add(pathEndPoint);
                        animatingPathData.angle = angle;
                        animateTransform(itemId, newState, e, translate, new Vector3(pathScalingX, pathScalingY, pathScalingZ),
                            radiusArc, animatingPathData, AnimateTransformType.AnimatePositionAlongPath, speed, filterTokens, clipChoice, -1);
                    }
                }
                else if (isSliding)
                {
                    // Sliding Doors are Y up	
                    SoundManager.ClipChoice clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    // Sliding doors and drawers use the sliding close sound for state 0 and the
                    // sliding open sound otherwise.
                    if (newState == 0)
                    {
                        clipChoice = SoundManager.ClipChoice.SlidingDoorClose;
                    }
                    else
                    {
                        clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    }
                    // TransformVector treats the pivot values as an offset. It applies the
                    // origin's rotation and scale but not its position, unlike the TransformPoint
                    // used for pivot doors. No timing data is needed, so Vector3.zero and 0 are
                    // passed.
                    Vector3 translate = new Vector3(pivotPositionX, pivotPositionZ, pivotPositionY);
                    translate = ICEscapesManager.Instance.getIceScapesOriginObject().transform.TransformVector(translate);
                    animateTransform(itemId, newState, e, translate, Vector3.zero, 0, null, AnimateTransformType.AnimatePosition, speed, filterTokens, clipChoice, -1);
                }
                else if (isSlidingDrawer)
                {
                    // The drawer branch computes exactly what the sliding door branch does. Only
                    // the log text differs.
                    SoundManager.ClipChoice clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    if (newState == 0)
                    {
                        clipChoice = SoundManager.ClipChoice.SlidingDoorClose;
                    }
                    else
                    {
                        clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    }
                    Vector3 translate = new Vector3(pivotPositionX, pivotPositionZ, pivotPositionY);
                    translate = ICEscapesManager.Instance.getIceScapesOriginObject().transform.TransformVector(translate);
                    animateTransform(itemId, newState, e, translate, Vector3.zero, 0, null, AnimateTransformType.AnimatePosition, speed, filterTokens, clipChoice, -1);
                }
                else
                {
                    // Pivot Doors are also Y-Up	
                    SoundManager.ClipChoice clipChoice = SoundManager.ClipChoice.SlidingDoorOpen;
                    if (newState == 0)
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh2;
                    }
                    else
                    {
                        clipChoice = SoundManager.ClipChoice.Woosh;
                    }
                    // Pivot doors read their timing from values 3–6 of the same list the pivot
                    // came from. Value 6 is negated like the bifold Y translation.
                    float openTime = float.Parse(valueTokens[3]);
                    float closeTime = float.Parse(valueTokens[4]);
                    float durationForHalfRotation = float.Parse(valueTokens[5]);
                    float deprecatedYTranslation = -float.Parse(valueTokens[6]);

                    Vector3 translate = new Vector3(pivotPositionX, pivotPositionZ, pivotPositionY);
                    // TransformPoint is used because the pivot is a location in origin space, so
                    // the origin's position matters here.
                    translate = ICEscapesManager.Instance.getIceScapesOriginObject().transform.TransformPoint(translate);
                    animateTransform(itemId, newState, e, translate, new Vector3(openTime, durationForHalfRotation, closeTime),
                        deprecatedYTranslation, null, AnimateTransformType.AnimateRotationAboutPivot, speed, filterTokens, clipChoice,
                        -1);
                }
            }
            else if (tokens[0].StartsWith("ANIMATE "))
            {
                // The behaviour is taken from the parents of the first Animator under the entity.
                // Without an Animator, the first InteractiveObjectBehavior among the children is
                // used.
                InteractiveObjectBehavior io = null;
                Animator animator = e.GetComponentInChildren<Animator>();
                if (animator != null)
                {
                    io = animator.gameObject.GetComponentInParent<InteractiveObjectBehavior>();
                }
                else
                {
                    io = e.GetComponentInChildren<InteractiveObjectBehavior>();
                }

                if (io != null)
                {
                    // In this branch the target state is tokens[2], not tokens[3] as in the
                    // transform animations. A request for the current state does nothing.
                    int newState = Int32.Parse(tokens[2]);
                    if (io.stateIndex != newState)
                    {
                        // The registry key joins tokens[1], the behaviour's object index and the
                        // entity id with colons. For example, "Door", 0 and 42 give "Door:0:42".
                        string objectId = tokens[1] + ":" + io.interactiveObject.index + ":" + e.Id;
                        InteractiveObject o = null;
                        lock (InteractiveObjectRegistry.interactiveObjects)
                        {
                            if (InteractiveObjectRegistry.interactiveObjects.ContainsKey(objectId))
                            {
                                o = InteractiveObjectRegistry.interactiveObjects[objectId];
                            }
                        }
                        if (o != null)
                        {
                            // A canned animation wins regardless of the name. After that, names
                            // are compared lowercased and the first match decides, so the order of
                            // these checks matters when a name fits several. The last fallback
                            // reads "toggle" from the object's stored actionTokens, not from this
                            // action.
                            if (o.cannedAnimation != null)
                            {
                                HandleReplaceObjectInteraction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(LEAF_WALL))
                            {
                                HandleLeafWallAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(SIT_STAND))
                            {
                                HandleSitStandAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(CURTAIN))
                            {
                                HandleCurtainAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(HOSPITAL_BED))
                            {
                                HandleReplaceObjectInteraction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(MONITOR_ON_ARM))
                            {
                                HandleReplaceObjectInteraction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(MILLWORK_CABINET_A))
                            {
                                HandleReplaceObjectInteraction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(MILLWORK_CABINET_B))
                            {
                                HandleReplaceObjectInteraction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(CONTAINMENT_DOORS))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(DOUBLE_SERVER_DOOR))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(DOUBLE_SERVER_DOOR_IPAD))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SKINNY_SERVER_DOOR_W_LH))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SKINNY_SERVER_DOOR_W_RH))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SKINNY_SERVER_DOOR_B_LH))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SKINNY_SERVER_DOOR_B_RH))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SIDE_DOUBLE_DOOR))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().EndsWith(SERVER_DOOR))
                            {
                                HandleDoorAnimateAction(o, newState, false);
                            }
                            else if (tokens[0].ToLower().Contains(ICEFILE))
                            {
                                HandleLoadFileAction(o, newState);
                            }
                            else if (getValueOfToken(o.actionTokens, "toggle").Length > 0)
                            {
                                HandleToggleAction(o, newState, false);
                            }
                        }
                    }
                }

                // The articulating-arm handling runs on its own. It happens even when no behaviour
                // was found or the state was already current.
                if (tokens[0].ToLower().Contains(ARTICULATING_ARM_WITH_MONITOR) ||
                    tokens[0].ToLower().Contains(ARTICULATING_ARM_WITH_TOOL))
                {
                    // getValueOfToken never returns null. An empty value splits into zero entries
                    // with RemoveEmptyEntries, so the loop below does not run.
                    string articulatingValues = getValueOfToken(tokens, "articulating");
                    if (articulatingValues != null)
                    {
                        string[] articulations = articulatingValues.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                        if (articulations != null)
                        {
                            InteractiveObjectBehavior[] children = e.GetComponentsInChildren<InteractiveObjectBehavior>();
                            // Angles are paired by position with the InteractiveObjectBehavior
                            // children in GetComponentsInChildren order. Any surplus on either
                            // side is ignored.
                            for (int i = 0; i < articulations.Length && i < children.Length; ++i)
                            {
                                float targetAngleDegrees = 0;
                                // An unparseable angle leaves the target at 0 degrees.
                                float.TryParse(articulations[i], out targetAngleDegrees);
                                Vector3 currentEulerAngles = children[i].gameObject.transform.localRotation.eulerAngles;
                                // C# % keeps the sign of the left operand, and eulerAngles.y is in
                                // [0, 360). For example, target 370 with current 5 gives 365 % 360
                                // = 5. Target -10 with current 350 gives -360 % 360 = 0, which is
                                // skipped.
                                float dif = targetAngleDegrees - currentEulerAngles.y;
                                dif = dif % 360;
                                if (Mathf.Abs(dif) > 0.01f) // sanity check tiny rotation
                                {
                                    // The movement receives the relative change in degrees, not
                                    // the absolute target angle.
                                    HandleArticulatingMovement(children[i].interactiveObject, children[i].gameObject, false, dif);
                                }
                            }
                        }
                    }
                }
            }
            // The value returned is Succes unless one of the replace or behaviour paths above set
            // something else.
            return result;
        }

        /// <summary>
        /// Replace a subcomponent of an Entity.   If we are replacing a subcomponent of the primary component that is visible, then we put 
        /// a copy into redBines so that we can restore when it is de-selected.  That way, when you switch between HVAC States, you get the 
        /// right object.
        /// </summary>
        /// <param name="tokens">Tokens</param>
        /// <param name="addToChild">The GameObject representing the Entity that we are adding RedBin components to.</param>
        /// <param name="translate">Translating the new object in prep for redbin add.</param>
        /// <param name="replacingObject">The game object that is being replaced.</param>
        private AttachActionResult SetupReplacingObject(EntityComponent e, long entityId, string action, string[] tokens, 
            GameObject addToChild, Vector3 translate, GameObject replacingObject)
        {
            AttachActionResult result = AttachActionResult.Succes;
            // With an ice matrix, addToChild is ignored. The replacement is detached and given the
            // entity's stored pose: its local position when icePositionSuperceded is set,
            // otherwise icePosition, plus iceRotation with an extra 90 degrees about world X, and
            // iceScale.
            if (e.hasIceMatrix)
            {
                replacingObject.transform.SetParent(null, false);

                if (e.icePositionSuperceded)
                {
                    replacingObject.transform.position = e.transform.localPosition;
                }
                else
                {
                    replacingObject.transform.position = e.icePosition;
                }
                replacingObject.transform.rotation = e.iceRotation;
                replacingObject.transform.Rotate(new Vector3(90, 0, 0), Space.World);
                replacingObject.transform.localScale = e.iceScale;
                // SetParent with false keeps the values just set as local ones, so they are read
                // in the ICEscapes origin's space. The following SetParent with true moves the
                // object under the entity while keeping that resulting world pose.
                GameObject scalingObject = ICEscapesManager.Instance.getIceScapesOriginObject();
                replacingObject.transform.SetParent(scalingObject.transform, false);
                replacingObject.transform.SetParent(e.gameObject.transform, true);

            }
            else if (addToChild != null)
            {
                // The replacement takes the marker child's world position plus the self-space
                // translate, which callers pass as zero. From the child's rotation it keeps only
                // the yaw, dropping pitch and roll.
                replacingObject.transform.SetParent(e.gameObject.transform, false);
                replacingObject.transform.position = addToChild.transform.position;
                replacingObject.transform.Translate(translate);
                float yRotation;
                Quaternion q = addToChild.transform.rotation;
                yRotation = q.eulerAngles.y;
                replacingObject.transform.rotation = Quaternion.identity;
                replacingObject.transform.Rotate(new Vector3(0, yRotation, 0), Space.World);
            }
            string objectName = getValueOfToken(tokens, "object");
            // For a TV, the scale is multiplied by width / 60. For example, width=47 scales by
            // about 0.783.
            if (objectName.Equals(TV)) 
            {
                //REPLACE_OBJECT;[Entity]layouts[Item]37120;47;0;0.0,0.0,0.0;0.0;object=TV;width=47;video=video1;current state=2;articulating=18.666,18.666,-341.333,-341.333,-21.333,-21.333
                string expectedWidth = getValueOfToken(tokens, "width");
                if (expectedWidth != null && expectedWidth.Length > 0)
                {
                    float width = float.Parse(expectedWidth);
                    width /= 60; // 1/5 scale embedded already default width 12_inch
                    replacingObject.transform.localScale = replacingObject.transform.localScale * width;
                }
            }

            // Reading renderer.material gives each renderer its own material instance, so the
            // gamma change does not touch shared materials. Materials named starting with "Video"
            // or "Black" are left alone.
            string newGamma = getValueOfToken(tokens, "gamma");
            if (newGamma != null && newGamma.Length > 0)
            {
                float gamma = float.Parse(newGamma);
                Renderer[] renderer = replacingObject.GetComponentsInChildren<Renderer>();
                for (int j = 0; j < renderer.Length; ++j)
                {
                    Material m = renderer[j].material;
                    if (!m.name.StartsWith("Video") && !m.name.StartsWith("Black"))
                    {
                        m.SetFloat("_GammaValue", gamma);
                        renderer[j].material = m;
                    }
                }
            }

            // A "current state" value triggers mesh preparation. If there are no MeshFilters, one
            // is added to each SkinnedMeshRenderer, sharing its mesh, so colliders can be built.
            // Bounds are then recalculated on each shared mesh, which affects every user of that
            // mesh.
            string currentStateString = getValueOfToken(tokens, "current state");
            bool containsCurrentState = currentStateString != null && currentStateString.Length > 0;
            if (containsCurrentState)
            {
                MeshFilter[] meshFilters = replacingObject.GetComponentsInChildren<MeshFilter>();
                if (meshFilters == null || (meshFilters.Length == 0))
                {
                    var skinnedRenderers = replacingObject.GetComponentsInChildren<SkinnedMeshRenderer>();
                    foreach (var skinnedRenderer in skinnedRenderers)
                    {
                        var meshFilter = skinnedRenderer.gameObject.AddComponent<MeshFilter>();
                        meshFilter.sharedMesh = skinnedRenderer.sharedMesh;
                    }
                    meshFilters = replacingObject.GetComponentsInChildren<MeshFilter>();
                }
                foreach (MeshFilter mf in meshFilters)
                {
                    mf.sharedMesh.RecalculateBounds();
                }
                // The error is logged only if no MeshFilter exists even after the skinned-mesh
                // fallback.
                if (meshFilters == null || meshFilters.Length == 0)
                {
                    Debug.LogError("Missing Mesh Filters!  Add them to the prefab for " + entityId + " " + action);
                }
            }
            // wait for RecalculateBounds to resolve for the following statement to be initialised correctly!
            var meshFiltersInChildren = replacingObject.GetComponentsInChildren<MeshFilter>();
            // Every MeshFilter under the replacement gets a MeasureableComponent and a
            // MeshCollider if missing. The collider's mesh is reassigned even when the collider
            // already existed.
            foreach (var meshFilter in meshFiltersInChildren)
            {
                if (meshFilter.gameObject.GetComponent<MeasureableComponent>() == null)
                {
                    meshFilter.gameObject.AddComponent<MeasureableComponent>();
                }

                var meshCollider = meshFilter.gameObject.GetComponent<MeshCollider>();
                if (meshCollider == null)
                {
                    meshCollider = meshFilter.gameObject.AddComponent<MeshCollider>();
                }
                meshCollider.sharedMesh = meshFilter.sharedMesh;
            }
            // remove component iff item is a leaf node
            bool isLeafNode = replacingObject.GetComponent<InteractiveObjectBehavior>() == null;
            // isLeafNode is true when the replacement's root has no InteractiveObjectBehavior. The
            // video player receives it together with the new URL.
            string newVideo = getValueOfToken(tokens, "video");
            if (newVideo != null && newVideo.Length > 0)
            {
                VideoPlayerComponent vpc = replacingObject.GetComponent<VideoPlayerComponent>();
                if (vpc != null)
                {
                    vpc.UpdateVideoURL(newVideo, isLeafNode);
                }
            }
            // The modes are exclusive and checked in order: a children prefix, then an
            // articulating chain, then a current state. Without any of them, the result is Succes
            // with no behaviour attached.
            string newChildrenPrefix = getValueOfToken(tokens, "children");
            string newArticulatingData = getValueOfToken(tokens, "articulating");
            if (newChildrenPrefix != null && newChildrenPrefix.Length > 0)
            {
                GameObject parent = replacingObject;
                int[] expectedRotationForChildren = null;
                // The comma list gives an integer rotation per child position, in an array sized
                // by the child count. Extra entries are ignored; missing or unparseable ones stay
                // 0. For example, "90,0" with three children gives [90, 0, 0]. The index counts
                // all children, not only those matching the prefix.
                string currentState = getValueOfToken(tokens, "current state");
                if (currentState != null && currentState.Length > 0)
                {
                    string[] children = currentState.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    if (children != null)
                    {
                        expectedRotationForChildren = new int[parent.transform.childCount];
                        for (int i = 0; i < expectedRotationForChildren.Length && i < children.Length; ++i)
                        {
                            int.TryParse(children[i], out expectedRotationForChildren[i]);
                        }
                    }
                }
                else
                {
                    expectedRotationForChildren = new int[parent.transform.childCount];
                }
                for (int i = 0; i < parent.transform.childCount; ++i)
                {
                    GameObject child = parent.transform.GetChild(i).gameObject;
                    if (child.name.StartsWith(newChildrenPrefix))
                    {
                        potentiallyAddCollider(child, false);
                        // The result of each child's AddInteractiveBehavior is not checked. This
                        // mode always reports Succes.
                        AddInteractiveBehavior(entityId, "", action, tokens, child, child, null, i, false, expectedRotationForChildren[i]);
                    }
                }
                result = AttachActionResult.Succes;
            }
            else if (newArticulatingData != null && newArticulatingData.Length > 0)
            {
                // Each value goes one level deeper along a chain of first children. For example,
                // "10,20" gives the replacement's first child 10 and that child's first child 20.
                // The hierarchy must be at least as deep as the list is long.
                string[] children = newArticulatingData.Split(new Char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                if (children != null)
                {
                    GameObject parent = replacingObject;
                    for (int i = 0; i < children.Length; ++i)
                    {
                        float expectedRotationForChildren = 0;
                        float.TryParse(children[i], out expectedRotationForChildren);
                        GameObject child = parent.transform.GetChild(0).gameObject;
                        potentiallyAddCollider(child, false);
                        AddInteractiveBehavior(entityId, "", action, tokens, child, child, null, i, false, expectedRotationForChildren);
                        parent = child;
                    }
                    result = AttachActionResult.Succes;
                }
            }
            else if (containsCurrentState)
            {
                // The whole replacement becomes a single interactive object, and its
                // AddInteractiveBehavior result decides success.
                potentiallyAddCollider(replacingObject, true);
                result = AddInteractiveBehavior(entityId, "", action, tokens, replacingObject, replacingObject, null, 0, true, 0f);
            }
            else
            {
                result = AttachActionResult.Succes;
            }
            if (result != AttachActionResult.Succes)
            {
                // On failure the replacement is destroyed. Unity's Destroy takes effect after the
                // current frame update, so until then the object is still counted as a child of
                // the entity.
                Destroy(replacingObject);
            }
            return result;
        }
    }
}
