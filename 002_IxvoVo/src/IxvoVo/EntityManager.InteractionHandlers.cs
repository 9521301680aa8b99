/*
 * Handles state changes on interactive scene objects, mostly by driving Animator triggers, helper
 * components and sounds. The load-file handler has three states: 0 hides the object and registers
 * a file choice, 1 shows it, and 2 tears the whole scene down. The teardown runs as a chain of
 * coroutines that share dissolveList and currentSpecialLoadFileState: dissolveScene clones and
 * hides every entity, DestroyEntities removes the originals, and cleanUpDissolve later destroys
 * the clones and sets the state back to Normal. The animate helpers fill in fields on per-entity
 * helper components, and those components run the actual motion or fade.
 */
using UnityEngine;
using System.Collections.Generic;


using IxvoVo.Multiplayer;

using Object = UnityEngine.Object;

namespace IxvoVo
{
    public partial class EntityManager: MonoBehaviour, Assets.IxvoVo.Scripts.Camera.CameraCallbackObject {

        /// <summary>
        /// newState 0 hides the object and records its "file" token as a menu choice, 1 shows it,
        /// and 2 clears and dissolves the scene. Every path, including any other value, ends with
        /// the interactive's setState(newState).
        /// </summary>
        private void HandleLoadFileAction(InteractiveObject interactiveObject, int newState) {
            if (newState == 0) {
                if (showDebugInfo())
                    updateDebugMessage("Received signal to HIDE transition object");

                Debug.Log("Received signal to HIDE transition object!");
                interactiveObject.hide();

                // An empty "file" token registers no menu entry. The object is still hidden.
                string file = getValueOfToken(interactiveObject.actionTokens, "file");
                if (file.Length > 0) {
                    //build up file choices
                    lock (fileChoices) {
                        // Choices are keyed by the full path, so a repeated path reuses its
                        // existing button and only updates its label and object.
                        FileMenuButton btn = null;
                        if (fileChoices.ContainsKey(file)) {
                            btn = fileChoices[file];
                        }
                        if (btn == null) {
                            btn = new FileMenuButton();
                            fileChoices.Add(file, btn);
                        }
                        // Only the part after the last separator is kept. For "scenes/a/b.obj",
                        // '/' is at index 8, so the label is "b.obj". A backslash is tried only if
                        // there is no '/'. With neither, i is -1 and Substring(0) keeps the whole
                        // string.
                        int i = file.LastIndexOf("/");
                        if (i == -1) {
                            i = file.LastIndexOf("\\");
                        }
                        btn.filename = file.Substring(i + 1);
                        btn.interactiveObject = interactiveObject;
                    }
                }
            } else if (newState == 1) {
                if (showDebugInfo())
                    updateDebugMessage("Received signal to SHOW transition object");

                Debug.Log("Received signal to SHOW transition object!");
                interactiveObject.show();
            } else if (newState == 2) {
                // The teardown runs only if this object's entity is still registered.
                bool entityExists = false;
                EntityComponent me = interactiveObject.interactive.GetComponent<EntityComponent>();
                if (me != null) {
                    lock (Entities) {
                        if (Entities.ContainsKey(me.Id))
                            entityExists = true;
                    }
                }

                // The Normal check blocks a second teardown while one is in progress.
                // cleanUpDissolve sets the state back to Normal when it finishes.
                if (entityExists && currentSpecialLoadFileState == SpecialLoadFileState.Normal) {
                    currentSpecialLoadFileState = SpecialLoadFileState.Destroying;

                    //hide vr menu while destroying scene
                    Player player = MultiplayerManager.Instance.GetSelf();
                    if (player != null && OptiTrackManager.Instance != null) {
                        OptiTrackManager.Instance.SetVRMenuVisibility(player, false);
                    }

                    // Pending interactive updates are dropped first, so none of them are applied
                    // to objects that are about to be destroyed.
                    lock (updateInteractiveQueue) {
                        updateInteractiveQueue.Clear();
                        Debug.Log("Cleared interactive queue");
                    }

                    // Each registered interactive is taken out of the finishes bookkeeping and its
                    // GameObject is destroyed. The registry is then emptied while still under the
                    // same lock.
                    lock (InteractiveObjectRegistry.interactiveObjects) {
                        foreach(InteractiveObject currentInteractiveObject in InteractiveObjectRegistry.interactiveObjects.Values) {
                            InteractiveObjectRegistry.removeInteractiveObjectFromFinishes(currentInteractiveObject);
                            if(currentInteractiveObject.interactive != null) {
                                Destroy(currentInteractiveObject.interactive);
                            }
                        }
                        InteractiveObjectRegistry.interactiveObjects.Clear();
                    }

                    if (showDebugInfo())
                        updateDebugMessage("Received signal to DESTROY everything");

                    Debug.Log("Received signal to DESTROY everything!");

                    // float.Parse throws on text it cannot parse, so each numeric token must be a
                    // plain number. A missing token keeps its default.
                    string fileDelayStr = getValueOfToken(interactiveObject.actionTokens, "fileLoadDelay");
                    float fileLoadDelay = 0;
                    if (fileDelayStr.Length > 0) {
                        fileLoadDelay = float.Parse(fileDelayStr);
                    }
                    // With a positive delay the scene dissolves. With none, no clones are made and
                    // cleanup simply runs after 5 seconds.
                    if (fileLoadDelay > 0) {
                        float transitionEffectTime = fileLoadDelay;
                        string totalDissolvingTimeStr = getValueOfToken(interactiveObject.actionTokens, "totalDissolvingTime"); // time for effect+time for destroy out of shader!
                        if (totalDissolvingTimeStr.Length > 0) {
                            transitionEffectTime = float.Parse(totalDissolvingTimeStr);
                        }

                        // The "dissolveEffect" token overrides the default per-object effect time.
                        // The value is then passed to dissolveScene in its effectTime slot.
                        float destroyTime = GAMEOBJECT_DESTRUCTION_WAIT_TIME;
                        string destroyTimeStr = getValueOfToken(interactiveObject.actionTokens, "dissolveEffect");
                        if (destroyTimeStr.Length > 0) {
                            destroyTime = float.Parse(destroyTimeStr);
                        }
                        // destroyPercent is given in percent and clamped to 0..1. For example,
                        // "50" becomes 0.5 and "150" becomes 1. Without the token, half the clones
                        // are picked.
                        float applyToPercentOfScene = 0.5f;
                        string percentStr = getValueOfToken(interactiveObject.actionTokens, "destroyPercent");
                        if (percentStr.Length > 0) {
                            applyToPercentOfScene = float.Parse(percentStr);
                            applyToPercentOfScene /= 100;
                            if (applyToPercentOfScene > 1) {
                                applyToPercentOfScene = 1;
                            }
                            if (applyToPercentOfScene < 0) {
                                applyToPercentOfScene = 0;
                            }
                        }

                        // Ash particles are on unless the token reads "off", in any letter case.
                        bool ashEnabled = true;
                        string ash = getValueOfToken(interactiveObject.actionTokens, "ash");
                        if (ash.Length > 0) {
                            ashEnabled = !ash.ToLower().Equals("off");
                        }

                        // Both coroutines start together. dissolveScene receives
                        // totalDissolvingTime as its destroyTime and the dissolveEffect value as
                        // its effectTime. cleanUpDissolve waits the same totalDissolvingTime
                        // before removing the clones.
                        StartCoroutine(dissolveScene(applyToPercentOfScene, transitionEffectTime, destroyTime, ashEnabled));
                        StartCoroutine(cleanUpDissolve(transitionEffectTime));
                    } else {
                        //now destroy the visualization, default after 5 seconds:
                        StartCoroutine(cleanUpDissolve(5));
                    }

                    // File choices are cleared only when this object itself names a file.
                    string file = getValueOfToken(interactiveObject.actionTokens, "file");
                    if (file.Length > 0) {
                        lock (fileChoices) {
                            fileChoices.Clear();
                        }
                    }

                    // The mesh, texture and material caches are emptied right away, while the
                    // dissolve coroutines may still be running on the cloned objects.
                    lock (Meshes) {
                        Meshes.Clear();
                        NegativeMeshes.Clear();
                        successfullyAddedOneMesh = false;
                    }

                    lock (Textures) {
                        Textures.Clear();
                        TexturesToConvertToAlpha.Clear();
                    }

                    lock (Materials) {
                        Materials.Clear();
                        TranslucentMaterials.Clear();
                        SecondMaterials.Clear();
                    }
                }
            }

            interactiveObject.interactive.setState(newState);
        }

        /// <summary>
        /// Runs after a delay. It destroys every dissolve clone, starts finishDestroyEverything,
        /// resets the load state to Normal, shows the VR menu again and sets the flag for a stage
        /// change after loading.
        /// </summary>
        IEnumerator<WaitForSeconds> cleanUpDissolve(float destroyTime) {
            updateDebugMessage("Cleanup Dissolve in " + destroyTime + " seconds.");
            Debug.Log("cleanUpDissolve A)");
            firstStageReceived = false;
            yield return new WaitForSeconds(destroyTime);
            updateDebugMessage("Cleaning up Dissolve NOW.");
            Debug.Log("cleanUpDissolve B) " + dissolveList.Count);

            // The clones are destroyed under the Entities lock, the same lock dissolveScene does
            // not hold while it adds to dissolveList. The list is cleared so a later teardown
            // starts empty.
            lock (Entities) {
                foreach(GameObject g in dissolveList) {
                    Destroy(g);
                }
                dissolveList.Clear();
            }

            StartCoroutine(finishDestroyEverything());

            currentSpecialLoadFileState = SpecialLoadFileState.Normal;
            //show vr menu after destroying scene
            Player player = MultiplayerManager.Instance.GetSelf();
            if (player != null && OptiTrackManager.Instance != null) {
                OptiTrackManager.Instance.SetVRMenuVisibility(player, true);
            }
            changeStageAfterLoadNewFile = true;
            Debug.Log("cleanUpDissolve C)");
        }

        /// <summary>
        /// Copies every entity, hides the originals, swaps a dissolve material and a Dissolve
        /// component onto a random share of the clones, then starts DestroyEntities. Opaque
        /// renderers that cannot take the effect are just disabled.
        /// </summary>
        IEnumerator<WaitForSeconds> dissolveScene(float applyToPercentOfScene, float destroyTime, float effectTime, bool ashEnabled) {
            // Time spent to intantiate gameobjects is related to poses in the scene graph and memory,
            // so break it into a write smeared over multiple updates/frames as needed:
            System.Diagnostics.Stopwatch stopWatch = new System.Diagnostics.Stopwatch();
            // Works on a snapshot of the entities, so the Entities lock is not held across the
            // frames this coroutine yields.
            List<EntityComponent> myEntities = new List<EntityComponent>();

            lock (Entities) {
                foreach(EntityComponent e in Entities.Values) {
                    myEntities.Add(e);
                }
            }

            stopWatch.Start();
            long timerMilliseconds = stopWatch.ElapsedMilliseconds;

            foreach(EntityComponent e in myEntities) {
                // instantiate things but don't disturb the original ones yet... first copy all of them, then hide them all, then make effects, then destroy all originals.

                GameObject g = Instantiate(e.gameObject);

                // The clone loses its interaction behaviour and EntityComponent, so it is not
                // treated as an interactive or registered entity.
                InteractiveObjectBehavior eB = g.GetComponent<InteractiveObjectBehavior>();
                if (eB != null) {
                    Destroy(eB);
                }
                g.name += "__DissolveAndDestroy__";

                EntityComponent eC = g.GetComponent<EntityComponent>();
                if (eC != null) {
                    Destroy(eC);
                }

                // Passing false keeps the clone's local transform under the original's parent.
                // Because the clone copies the original's local values, it lands where the
                // original was.
                g.transform.SetParent(e.transform.parent, false);

                dissolveList.Add(g);

                e.gameObject.SetActive(false);

                // After about 30 ms of cloning the coroutine yields one frame and restarts its
                // timer, spreading the work over several frames.
                if (stopWatch.ElapsedMilliseconds - timerMilliseconds > 30) {
                    yield return null;
                    stopWatch.Restart();
                    timerMilliseconds = stopWatch.ElapsedMilliseconds;
                }
            }

            Debug.Log("Thanos: Cloned and hid all entities.");

            for (int j = 0; j < dissolveList.Count; j++) {
                GameObject g = dissolveList[j];
                
                // Each clone is picked independently with chance applyToPercentOfScene. Renderers
                // on clones that are not picked are left as they are.
                if(Random.value <= applyToPercentOfScene) {
                    Renderer[] renders = g.GetComponentsInChildren<Renderer>();
                    foreach(Renderer r in renders) {
                        // Only renderers in queues below 2500 (opaque and alpha-tested) get the
                        // effect. Renderers in higher queues, such as transparent ones, are simply
                        // disabled.
                        if(r.material.renderQueue < 2500) {
                            MeshFilter mf = r.gameObject.GetComponent<MeshFilter>();
                            Mesh mesh = null;
                            if (mf != null) {
                                mesh = mf.sharedMesh;
                            }
                            if (mf != null && mesh != null && mesh.vertexCount > 0) {
                                Bounds b = mesh.bounds;
                                // Counts the local axes along which the mesh is thicker than 0.01.
                                // Only meshes with at least two such axes may emit ash, so thin
                                // line-like meshes do not.
                                int dimensionsOutsideOfPlane = 0;
                                if(b.extents.x > .01f) {
                                    dimensionsOutsideOfPlane++;
                                }
                                if (b.extents.y > .01f) {
                                    dimensionsOutsideOfPlane++;
                                }
                                if (b.extents.z > .01f) {
                                    dimensionsOutsideOfPlane++;
                                }

                                // The original tint and main texture carry over to the new
                                // material. White is used when the shader has no _Color property.
                                Color c = Color.white;
                                if (r.material.HasProperty("_Color")) {
                                    c = r.material.GetColor("_Color");
                                }

                                Texture t = r.material.GetTexture("_MainTex");

                                Material outputMaterial = null;

                                // A fresh copy of the ice_dissolve material is made for each
                                // renderer, so setting its texture and colour does not affect the
                                // shared asset.
                                outputMaterial = new Material(Resources.Load("Materials/ice_dissolve") as Material);

                                if (t != null) {
                                    outputMaterial.SetTexture("_MainTex", t);
                                }

                                outputMaterial.SetColor("_Color", c);

                                r.material = outputMaterial;

                                Dissolve d = r.gameObject.GetComponent<Dissolve>();
                                // Timing is set only on a newly added Dissolve. A Dissolve already
                                // on the object keeps its timings, and only its source is set.
                                if (d == null) {
                                    d = r.gameObject.AddComponent<Dissolve>();
                                    d.effectDuration = effectTime;

                                    float delayUntilStart = 0;
                                    float span = destroyTime;

                                    // One hacky thing to make the cloth/silk floor a bit more interesting:
                                    MeshComponent myMesh = r.gameObject.GetComponent<MeshComponent>();

                                    //if this is the floor... bluntly, at the expense of some file-format extensibility... we will extend the effect to be longer and start earlier than the rest of the scene to give it some more gravity:
                                    if (myMesh != null && myMesh.meshParams.ContainsKey(MeshConstants.IS_FLOOR) && (bool)myMesh.meshParams[MeshConstants.IS_FLOOR]) {
                                        // For a mesh flagged as floor, the effect waits half of
                                        // destroyTime and then runs over the other half. For
                                        // example, with 10 s the floor starts at 5 s with a 5 s
                                        // span, while other meshes start at 0 with the full 10 s.
                                        delayUntilStart = destroyTime/2;
                                        span = destroyTime/2;
                                    }
                                    
                                    d.availableTimeSpan = span;
                                    d.delayUntilStart = delayUntilStart;

                                    d.allowParticles = ((dimensionsOutsideOfPlane >= 2) && ashEnabled);
                                }
                                d.source = r.gameObject;
                            } else {
                                // A renderer with no usable mesh (no MeshFilter, no shared mesh,
                                // or zero vertices) is hidden instead of dissolved.
                                r.enabled = false;
                                Debug.Log("Could not apply to " + r.gameObject.name);
                                Debug.Log(g.name + " because mf=" + mf + " shared mesh is null");
                            }
                        } else {
                            r.enabled = false;
                        }
                    }
                }
            }

            Debug.Log("Thanos: Setup all effects on clones.");
            // The originals are destroyed only after every clone is set up, so there is never a
            // frame where a clone is missing.
            StartCoroutine(DestroyEntities());
        }

        /// <summary>
        /// Waits half a second, then destroys every registered entity or light and empties
        /// Entities.
        /// </summary>
        IEnumerator<WaitForSeconds> DestroyEntities() {
            // to stagger this process, pause just a little bit more before destroying the other objects:
            yield return new WaitForSeconds(.5f);

            Debug.Log("Thanos: Going to destroy all original entities.");

            lock (Entities) {
                // The ids are gathered first, so the enumeration of Entities.Values is finished
                // before any destroy call runs.
                List<long> originalEntities = new List<long>();

                foreach(EntityComponent e in Entities.Values) {
                    originalEntities.Add(e.Id);
                }

                foreach(long entityId in originalEntities) {
                    destroyEntityOrLight(entityId);
                }

                Entities.Clear();
            }

            Debug.Log("Thanos: destroyed all original entities.");
        }

        void LateUpdate () {
            // LateUpdate runs after every Update in the frame. Pending times reset here are
            // therefore seen as cleared only from the next frame.
            if(clearPending.Count > 0) {
                foreach(InteractiveObjectBehavior ot in clearPending.Values) {
                    ot.interactionPendingTime = 0;
                }
                clearPending.Clear();
            }
        }

        /// <summary>
        /// Starts an alpha fade on the controlling entity through its AnimatingMaterialHelper,
        /// adding the helper if needed. A request that arrives while a fade is still running is
        /// ignored.
        /// </summary>
        private void animateMaterial(long controllingEntityId, int goToState, float alphaFinal, float duration) {
            EntityComponent eC = null;

            lock (Entities) {
                if (Entities.ContainsKey(controllingEntityId)) {
                    eC = Entities[controllingEntityId];
                }
            }

            if (eC != null) {
                AnimatingMaterialHelper aMH = eC.gameObject.GetComponent<AnimatingMaterialHelper>();

                if(aMH == null) {
                    aMH = eC.gameObject.AddComponent<AnimatingMaterialHelper>();
                }

                // Settings are overwritten only when the helper has just been added or has
                // finished its previous fade.
                if (aMH.justAwoke || aMH.finished) {
                    aMH.controllingEntityId = controllingEntityId;
                    aMH.goToState = goToState;
                    aMH.entity = eC.gameObject;
                    aMH.duration = duration;
                    
                    // Reading .material gives each renderer its own instance, so the fade does not
                    // change shared materials. startAlpha is overwritten in each pass and ends up
                    // as the last renderer's alpha. With no renderers it keeps its old value and
                    // the material list is empty.
                    MeshRenderer[] meshRenderers = eC.GetComponentsInChildren<MeshRenderer>();
                    Material[] materials = new Material[meshRenderers.Length];
                    for (int j = 0; j < meshRenderers.Length; j++) {
                        Color c = meshRenderers[j].material.GetColor("_Color");
                        aMH.startAlpha = c.a;
                        materials[j] = meshRenderers[j].material;
                    }
                    aMH.endAlpha = alphaFinal;
                    aMH.materials = materials;

                    aMH.startTime = Time.time;
                    
                    // needToDetermineIfAnimating and finished=false hand the prepared fade to the
                    // helper component, which runs it from startTime.
                    aMH.needToDetermineIfAnimating = true;
                    aMH.finished = false;
                }
            }
        }

        /// <summary>
        /// Without immediate, it rotates by articulatingRotation degrees around the object's own Y
        /// axis, starting from its current rotation, over one second. With immediate, it sets the
        /// local rotation to exactly that angle from identity, so the two paths differ when the
        /// object was already turned.
        /// </summary>
        private void HandleArticulatingMovement(InteractiveObject interactiveObject, GameObject entityGO, bool immediate, float articulatingRotation) {
            if(immediate == false) {
                AnimatingArticulatingHelper aAd = entityGO.GetComponent<AnimatingArticulatingHelper>();

                if (aAd == null) {
                    aAd = entityGO.AddComponent<AnimatingArticulatingHelper>();
                }

                // A rotation is set up only when the helper is new or done. A request that arrives
                // mid-rotation is dropped.
                if (aAd.justAwoke || aAd.finished) {
                    aAd.controllingEntityId = -1;
                    aAd.goToState = 0;
                    aAd.entity = entityGO;
                    aAd.duration = 1;

                    aAd.needToDetermineIfAnimating = false;
                    aAd.finished = false;
                    aAd.justAwoke = true;

                    aAd.doLocal = true;
                    aAd.startPosition = entityGO.transform.localPosition;
                    aAd.startRotation = entityGO.transform.localRotation;

                    //we need to build up the end Rotation here
                    entityGO.transform.Rotate(Vector3.up, articulatingRotation);
                    aAd.endRotation = entityGO.transform.localRotation;
                    entityGO.transform.localRotation = aAd.startRotation;

                    //we need to build up the pivot here
                    aAd.pivot = entityGO.transform.position;
                    aAd.rotAngle = articulatingRotation;
                    aAd.rotAxis = Vector3.up;

                    aAd.animateRotateAroundPivot = true;

                    aAd.startTime = Time.time;
                }
            } else {
                // The helper is removed so a running animation cannot overwrite the rotation that
                // is snapped into place here.
                AnimatingArticulatingHelper arh = entityGO.GetComponent<AnimatingArticulatingHelper>();
                if (arh != null) {
                    Destroy(arh);
                }
                entityGO.transform.localRotation = Quaternion.identity;
                entityGO.transform.Rotate(new Vector3(0, articulatingRotation, 0), Space.Self);
            }
        }


        /// <summary>
        /// Starts a move, path move or pivot rotation on each target entity, then plays the clip on
        /// the controlling entity's AudioSource. The clip plays whether or not any target actually
        /// started.
        /// </summary>
        private void animateTransform(long controllingEntityId, int goToState, EntityComponent entity, Vector3 posVec, Vector3 rotVector, float rotAngle, AnimatingPathData path, AnimateTransformType animateType, float duration, string[] targetEntities, SoundManager.ClipChoice clipChoice, long leadingEntityId = -1) {
            foreach (string targetEntity in targetEntities) {
                EntityComponent eC = null;

                // Target ids are decimal strings. long.Parse throws on anything else, and ids with
                // no matching entity are skipped.
                long tE = long.Parse(targetEntity);
                lock (Entities) {
                    if (Entities.ContainsKey(tE)) {
                        eC = Entities[tE];
                    }
                }

                if (eC != null) {
                    AnimatingTransformHelper aTh = eC.gameObject.GetComponent<AnimatingTransformHelper>();

                    if(aTh == null) {
                        aTh = eC.gameObject.AddComponent<AnimatingTransformHelper>();
                    }

                    // As with the other helpers, a target that is still animating ignores the new
                    // request.
                    if (aTh.justAwoke || aTh.finished) {
                        aTh.controllingEntityId = controllingEntityId;
                        aTh.goToState = goToState;
                        aTh.entity = eC.gameObject;
                        aTh.duration = duration;
                        
                        aTh.startPosition = eC.transform.position;
                        if(animateType == AnimateTransformType.AnimatePositionAlongPath) {
                            aTh.path = path;
                            // goToState 1 moves forward by points[2]-points[1], and any other
                            // state moves back by the reverse. For example, with
                            // points[1]=(0,0,0), points[2]=(0,2,0) and start (5,0,0), state 1 ends
                            // at (5,2,0) with offsetStart (5,0,0).
                            aTh.endPosition = aTh.startPosition + ((goToState == 1) ? path.points[2] - path.points[1] : path.points[1] - path.points[2]);
                            aTh.offsetStart = aTh.startPosition - ((goToState == 1) ? path.points[1] : path.points[2]);
                            aTh.pivot = posVec;
                            aTh.startRotation = eC.transform.rotation;
                            aTh.rotAxis = rotVector;
                            aTh.rotAngle = rotAngle;

                            aTh.animatePositionAlongPath = true;
                        }
                        if (animateType == AnimateTransformType.AnimatePosition) {
                            // posVec is a relative offset here. For example, start (1,0,0) plus
                            // posVec (0,0,3) ends at (1,0,3).
                            aTh.endPosition = aTh.startPosition + posVec;

                            aTh.animatePosition = true;
                        }
                        if (animateType == AnimateTransformType.AnimateRotationAboutPivot) {
                            // A follower copies the leading entity's current helper pivot, so it
                            // is read at the moment this call runs.
                            if(leadingEntityId != -1) {
                                lock (Entities) {
                                    if (Entities.ContainsKey(leadingEntityId)) {
                                        aTh.leadingEntity = Entities[leadingEntityId];
                                        aTh.leadingPivot = aTh.leadingEntity.GetComponent<AnimatingTransformHelper>().pivot;
                                    }
                                }
                            }

                            // Here posVec is the world pivot, and offsetStart is the entity's
                            // position relative to that pivot.
                            aTh.offsetStart = aTh.startPosition - posVec;
                            aTh.pivot = posVec;
                            aTh.startRotation = eC.transform.rotation;
                            aTh.rotAxis = rotVector;
                            aTh.rotAngle = rotAngle;
                            aTh.animateRotateAroundPivot = true;
                        }
                        aTh.startTime = Time.time;

                        aTh.needToDetermineIfAnimating = true;
                        aTh.finished = false;
                    }
                }
            }

            EntityComponent e = null;

            lock (Entities) {
                if (Entities.ContainsKey(controllingEntityId)) {
                    e = Entities[controllingEntityId];
                }
            }

            // The controlling entity is looked up again because it may not be among the targets.
            if (e != null) {
                SoundManager.Instance.playClipSoftly(e.GetComponent<AudioSource>(), clipChoice);
            }
        }

        /// <summary>
        /// Looks for an Animator on the object, then its children, then its parents. State 1 fires
        /// MoveSSDown, or MoveSSDownFast when immediate, and any other state fires MoveSSUp.
        /// </summary>
        private void HandleSitStandAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            Animator anim = interactiveObject.interactive.GetComponent<Animator>();
            if (anim == null) {
                anim = interactiveObject.interactive.GetComponentInChildren<Animator>();
            }
            if (anim == null) {
                anim = interactiveObject.interactive.transform.GetComponentInParent<Animator>();
            }
            if (newState == 1) {
                // The opposite trigger is reset first, so a trigger still queued from an earlier
                // change cannot fire after this one.
                anim.ResetTrigger("MoveSSUp");
                anim.SetTrigger("MoveSSDown" + (immediate ? "Fast" : ""));
            } else {
                anim.ResetTrigger("MoveSSDown");
                anim.ResetTrigger("MoveSSDownFast");
                anim.SetTrigger("MoveSSUp");
            }
            // Immediate changes play no sound. This also covers state sync, where the move has to
            // happen silently.
            if (!immediate)
                SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.SitStand, 0.1f);

            interactiveObject.interactive.setState(newState);
        }

        private void HandleDoorAnimateAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            // Runs only when the state actually changes. Otherwise each call would flip the doors
            // again, and setState is skipped too.
            if (interactiveObject.interactive.stateIndex != newState) {
                AnimateDoor[] anims = interactiveObject.interactive.GetComponentsInChildren<AnimateDoor>();
                if (anims != null) {
                    for (int j = 0; j < anims.Length; j++) {
                        // Every AnimateDoor under the object starts, and immediate is passed on so
                        // the doors can jump instead of animating.
                        anims[j].beginAnimate(immediate);
                    }
                    if (!immediate)
                        SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.Woosh, 0.1f);
                }
                interactiveObject.interactive.setState(newState);
            }
        }

        /// <summary>
        /// The "toggle" token is a comma list of component type names, each optionally followed by
        /// ":flag" parts. Every name is tried on the object and all of its descendants.
        /// </summary>
        private void HandleToggleAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            string scriptTokens = getValueOfToken(interactiveObject.actionTokens, "toggle");
            if (scriptTokens.Length > 0) {
                string[] scripts = scriptTokens.Split(',');
                Transform[] children = interactiveObject.interactive.GetComponentsInChildren<Transform>();
                foreach (Transform child in children) {
                    foreach (string script in scripts) {
                        string toggleScriptName = script;
                        bool log = false;
                        bool toggleObject = false;
                        bool permitPlayPause = false;
                        bool permitEnableDisable = false;
                        // A plain name enables the component in state 0 and disables it otherwise.
                        // Once any ':' is present, only the listed flags act, so "Name:" with no
                        // known flag changes nothing.
                        if (script.Contains(":")) {
                            string[] parts = script.Split(':');
                            toggleScriptName = parts[0];
                            if (parts.Length >= 2) {
                                log = true;
                                for (int i = 1; i < parts.Length; i++) {
                                    // "object" toggles the whole child GameObject, "playpause"
                                    // plays or pauses a UniversalMediaPlayer, and "enabledisable"
                                    // toggles the component. For example,
                                    // "UniversalMediaPlayer:playpause" plays in state 0 and pauses
                                    // otherwise, without changing enabled.
                                    if (parts[i].Equals("object")) {
                                        toggleObject = true;
                                    } else if (parts[i].Equals("playpause")) {
                                        permitPlayPause = true;
                                    } else if (parts[i].Equals("enabledisable")) {
                                        permitEnableDisable = true;
                                    }
                                }
                            }
                        }
                        
                        // GetComponent(string) looks the component up by type name. Only Behaviour
                        // components can be toggled, and other matches are ignored.
                        Behaviour component = child.gameObject.GetComponent(toggleScriptName) as Behaviour;
                        if (component != null) {
                            if (!log) {
                                component.enabled = (newState == 0) ? true : false;
                                continue;
                            }

                            if (toggleObject) {
                                child.gameObject.SetActive((newState == 0) ? true : false);
                            }

                            if (permitPlayPause) {
                                if (component is UMP.UniversalMediaPlayer) {
                                    UMP.UniversalMediaPlayer videoPlayer = component as UMP.UniversalMediaPlayer;
                                    if (newState == 0) {
                                        // Play and Pause are called only when they would change
                                        // playback, so repeating the same state does nothing.
                                        if (!videoPlayer.IsPlaying) {
                                            videoPlayer.Play();
                                        }
                                    } else {
                                        if (videoPlayer.IsPlaying) {
                                            videoPlayer.Pause();
                                        }
                                    }
                                }
                            }

                            if (permitEnableDisable) {
                                component.enabled = (newState == 0) ? true : false;
                            }
                        }
                    }                    
                }
            }
            interactiveObject.interactive.setState(newState);
        }

        /// <summary>
        /// Works like the fixed-trigger handlers, but the trigger names come from the object's
        /// canned animation: stateStrings[0] (with "Fast" when immediate) for state 1, and
        /// stateStrings[1] otherwise.
        /// </summary>
        private void HandleReplaceObjectInteraction(InteractiveObject interactiveObject, int newState, bool immediate) {
            InteractiveObject.ReplaceObjectCannedAnimation ro = interactiveObject.cannedAnimation;
            Animator anim = interactiveObject.interactive.GetComponent<Animator>();
            if (anim == null) {
                anim = interactiveObject.interactive.GetComponentInChildren<Animator>();
            }
            if (anim == null) {
                anim = interactiveObject.interactive.transform.GetComponentInParent<Animator>();
            }
            // Without an Animator no trigger fires, but the sound and state update still happen.
            if (anim != null) {
                if (newState == 1) {
                    anim.ResetTrigger(ro.stateStrings[1]);
                    anim.SetTrigger(ro.stateStrings[0] + (immediate ? "Fast" : ""));
                } else {
                    anim.ResetTrigger(ro.stateStrings[0]);
                    anim.ResetTrigger(ro.stateStrings[0] + "Fast");
                    anim.SetTrigger(ro.stateStrings[1]);
                }
            }
            // The clip plays only on animated changes and only if the canned animation allows it.
            if (!immediate && ro.allowClip) {
                SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), ro.clip, 0.1f);
            }
                interactiveObject.interactive.setState(newState);

        }

        /// <summary>
        /// State 1 fires WallOpen, or WallOpenFast when immediate. Any other state resets both open
        /// triggers and fires WallClose.
        /// </summary>
        private void HandleLeafWallAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            Animator anim = interactiveObject.interactive.GetComponent<Animator>();
            if (anim == null) {
                anim = interactiveObject.interactive.GetComponentInChildren<Animator>();
            }
            if (anim == null) {
                anim = interactiveObject.interactive.transform.GetComponentInParent<Animator>();
            }
            if (newState == 1) {
                anim.ResetTrigger("WallClose");
                anim.SetTrigger("WallOpen" + (immediate ? "Fast" : ""));
            } else {
                anim.ResetTrigger("WallOpen");
                anim.ResetTrigger("WallOpenFast");
                anim.SetTrigger("WallClose");
            }
            if (!immediate)
                SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.LeafWall, 0.1f);

            interactiveObject.interactive.setState(newState);
        }

        /// <summary>
        /// State 1 fires CurtainOpen, or CurtainOpenFast when immediate. Any other state resets
        /// both open triggers and fires CurtainClose, with its own clip and a smaller last argument
        /// than the other handlers.
        /// </summary>
        private void HandleCurtainAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            Animator anim = interactiveObject.interactive.GetComponent<Animator>();
            if (anim == null) {
                anim = interactiveObject.interactive.GetComponentInChildren<Animator>();
            }
            if (anim == null) {
                anim = interactiveObject.interactive.transform.GetComponentInParent<Animator>();
            }
            if (newState == 1) {
                anim.ResetTrigger("CurtainClose");
                anim.SetTrigger("CurtainOpen" + (immediate ? "Fast" : ""));
            } else {
                anim.ResetTrigger("CurtainOpen");
                anim.ResetTrigger("CurtainOpenFast");
                anim.SetTrigger("CurtainClose");
            }
            if (!immediate)
                SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.CurtainsOpenClose, 0.05f);

            interactiveObject.interactive.setState(newState);
        }

        /// <summary>
        /// Drives an Animator with up to three states through GoToState{n} triggers, with a Fast
        /// variant when immediate. It then records the state and passes the interaction on.
        /// </summary>
        private void HandleApplyToAction(InteractiveObject interactiveObject, int newState, bool immediate) {
            Animator anim = interactiveObject.interactive.GetComponent<Animator>();
            if (anim == null) {
                anim = interactiveObject.interactive.GetComponentInChildren<Animator>();
            }
            if (anim == null) {
                anim = interactiveObject.interactive.transform.GetComponentInParent<Animator>();
            }
            
            if (anim != null) {
                // For the two states other than newState, both the normal and Fast triggers are
                // reset so they cannot fire after this change. Only the trigger for newState stays
                // set.
                for (int j = 0; j < 3; j++) {
                    if (newState != j) {
                        anim.ResetTrigger("GoToState" + j);
                        anim.ResetTrigger("GoToState" + j + "Fast");
                    }
                    anim.SetTrigger("GoToState" + newState + (immediate ? "Fast" : ""));
                }
            }

            interactiveObject.interactive.setState(newState);

            // The pass-through handler runs after setState, so it sees the new state.
            HandlePassThroughAction(interactiveObject, false);
        }
    }
}
