/*
 * Turns one VR hand controller's tracking and buttons into scene interaction. Each frame, Update
 * checks controller health and per-frame button edges, builds the hand ray for the current client
 * type, then dispatches on the static interactionMode, which both hand instances share. The nested
 * InteractivityManager owns hover highlights, touch and ray triggering of interactive objects,
 * pick-up attachment and drag ghosts; handleNormalMode and the Dragging case drive it. Thumbstick
 * input rotates the stage or casts a teleport arc, and a two-trigger floor routine kept in static
 * flags calibrates the camera rig. Several int button queries return 1 for the right hand, -1 for
 * the left and 0 for nothing, so callers can tell the sides apart.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Valve.VR;
using CurvedUI;
using Assets.IxvoVo.Scripts.Messaging.Command.Invoker;
using System;
using IxvoVo.Multiplayer;
using System.Collections;
using System.Globalization;

namespace IxvoVo
{
    /// <summary>
    /// One instance sits on each hand. Start decides the side from the GameObject name, and
    /// SetDominant decides whether this hand points (dominant) or carries the touchable menu
    /// (non-dominant). State that must agree across both hands, such as the interaction mode,
    /// calibration progress and dominant pointer hits, is held in static fields. Per-hand state
    /// lives in instance fields.
    /// </summary>
    public class HandControllerInput : MonoBehaviour, MeasuringToolManipulator, InteractivityController, ApplicationUIState.ApplicationUIStateChangeListener
    {
        /// <summary>
        /// Distance pushed along the hand ray before casting or placing hit points. Rays therefore
        /// start 0.15 units ahead of the controller, so the cast does not hit the controller's own
        /// geometry first.
        /// </summary>
        private const float AVOID_COLLISION_WITH_CONTROLLER = 0.15f;
        /// <summary>
        /// Together with the buffer below, this forms a hysteresis band in TouchableMenuUpdate. The
        /// dominant hand switches to Pointing when it is closer than 0.25 to the other controller
        /// and back to Neutral only beyond 0.35. Between those distances the pose is left as it is,
        /// so it does not flicker at the boundary.
        /// </summary>
        private const float ACTIVATE_CONTROLS_DISTANCE = 0.3f;
        private const float ACTIVATE_CONTROLS_BUFFER_ZONE = 0.05f;
        private const float ANIMATION_SPEED = 400f;

        /// <summary>
        /// Written to HandOffset in Start so the visible hand model sits at a fixed local offset
        /// from the tracked controller transform.
        /// </summary>
        private readonly Vector3 HandOffsetVector = new Vector3(0f, -0.023f, -0.17f);
        private readonly Quaternion HandOffsetRotation = Quaternion.Euler(0, 0, 0);

        /// <summary>
        /// Per-frame result of intersection tests. handleIntersectingInteractiveObjects resets it
        /// before each test, and findIntersectingInteractiveObject and handleExitingCondition fill
        /// the flags that later steps act on.
        /// </summary>
        internal class IntersectingState
        {
            internal Vector3 interactiveHit = Vector3.zero;
            internal bool detach;
            internal bool attach;
            internal bool entering;
            internal bool containing;
            internal bool exiting;
            /// <summary>
            /// Infinity means nothing was hit. A touch through the hand sphere sets it to 0, as the
            /// closest possible contact.
            /// </summary>
            internal float minDistance = float.PositiveInfinity;

            internal void Reset()
            {
                detach = false;//detach the state that is attached
                attach = false;//attach this state
                entering = false;//for hand touching a collider
                containing = false;//container remains the same.  container = the interactive object
                exiting = false;
                interactiveHit = Vector3.zero;
                minDistance = float.PositiveInfinity;
            }
        }

        /// <summary>
        /// Per-hand helper that decides which interactive object the hand is touching or pointing
        /// at. Each frame it shows hover clones and pointers, fires interactions, attaches pick-up
        /// objects to the controller, and manages drag ghosts for draggable entities. It calls back
        /// into its owning controller through InteractivityController for buttons, rumble, side and
        /// dominance.
        /// </summary>
        internal class InteractivityManager
        {
            /// <summary>
            /// Switches for findRayIntersectingInteractiveObject. By default a ray may pick objects
            /// through their InteractiveObjectBehavior but not through an InteractiveToken.
            /// </summary>
            internal bool allowIntersectIOB = true;
            internal bool allowIntersectToken = false;
            internal IntersectingState intersectingState = new IntersectingState();
            /// <summary>
            /// Time of the last ray or trigger interaction. triggerInteractiveObject only fires if
            /// more than one second has passed since this value.
            /// </summary>
            internal float lastInteraction;
            private RaycastHit intersectionPoint;
            private bool intersectionPointValid;
            private bool has3dPointer = false;
            internal GameObject currentHoverOfInteractiveItem;
            /// <summary>
            /// Highlight duplicate of currentHoverOfInteractiveItem. It is put on the Ignore
            /// Raycast layer so it never blocks the rays that created it.
            /// </summary>
            internal GameObject currentHoverOfInteractiveItemClone;
            /// <summary>
            /// Interactive object the hand sphere is currently inside. A change of value raises
            /// intersectingState.entering, and losing it raises exiting.
            /// </summary>
            internal GameObject currentInside;
            internal InteractiveObject interactiveObject;
            private GameObject[] pointerMarker;
            /// <summary>
            /// Pick-up object held by this hand, or null. While it is set, a highlighted object can
            /// receive its effect on trigger release through triggerHoveredObject.
            /// </summary>
            internal InteractiveObject attachedInteractiveObject;
            /// <summary>
            /// Time of the last attach or detach. findIntersectingInteractiveObject ignores sphere
            /// contacts for 0.5 seconds after it, so the hand cannot pick up again or drop while
            /// still inside the collider it just used.
            /// </summary>
            private float attachedTime;
            /// <summary>
            /// Visual copy of the attached object, parented to the controller. detachAttached
            /// destroys it.
            /// </summary>
            private GameObject ClonedInteractiveObject;

            /// <summary>
            /// The 3D pointer defaults to on. When has3dPointer is false, pointer markers are never
            /// created, shown or hidden.
            /// </summary>
            internal InteractivityManager(InteractivityController interactivityController, bool has3dPointer = true)
            {
                this.has3dPointer = has3dPointer;
                this.interactivityController = interactivityController;
            }

            /// <summary>
            /// Stores the latest ray hit for showPointer, which sizes the pointer stick to its
            /// distance. resetIndicatorsUI clears the valid flag at the start of every Update, so a
            /// hit counts only in the frame it was set.
            /// </summary>
            internal void setIntersectionPoint(RaycastHit intersection)
            {
                intersectionPoint = intersection;
                intersectionPointValid = true;
            }

            /// <summary>
            /// Main per-frame step for NormalMode and MeasuringTool. If an object is held, it
            /// refreshes the hover highlight; otherwise it may start a drag and stop there. It then
            /// finds the touched or ray-hit object, shows its highlight and pointer, and handles
            /// entering, attaching, trigger release and cancel. A true return tells
            /// handleNormalMode to skip stage changes and calibration. highlightShown is set when a
            /// hover highlight was requested.
            /// </summary>
            internal bool handleIntersectingInteractiveObjects(bool hasRay, Ray handRay, ref bool highlightShown)
            {
                // Cleared first so that an object chosen in an earlier frame is never acted on
                // unless it is found again in this frame.
                interactiveObject = null;

                if (HandControllerInput.interactionMode == InteractionMode.NormalMode)
                {
                    // While holding a pick-up, the held object stays the candidate, and the ray
                    // only chooses which scene object gets highlighted as the target for applying
                    // it.
                    if (attachedInteractiveObject != null)
                    {
                        if (Settings.AllowInteractivity)
                        {
                            if (hasRay)
                            {
                                ReevaluateHoverHighlighting(handRay);
                            }

                            // A highlight exists for this hand's side, so the held object is put
                            // into state 1. attachInteractiveObject and detachAttached put it back
                            // to state 0.
                            if (interactivityController.isRightController() && EntityManager.Instance.currentHighlightedObjectRH != null ||
                                !interactivityController.isRightController() && EntityManager.Instance.currentHighlightedObjectLH != null)
                            {
                                attachedInteractiveObject.interactive.setState(1);
                            }
                            interactiveObject = attachedInteractiveObject;
                        }

                        //detach state cannot be attached during a pending interaction operation
                        if (!Settings.AllowInteractivity || ConnectionManager.Instance.State != ConnectionState.CONNECTED)
                        {
                            // With interactivity off or the connection not CONNECTED, the held
                            // object is dropped silently: no audio and no highlight on the left
                            // side. The cleared candidate keeps the rest of this frame from using
                            // it.
                            interactiveObject = null;
                            //the trigger could have also been pressed at the same time.
                            detachAttached(false);
                        }
                    }
                    else if(Settings.AllowInteractivity)
                    {
                        // Only when nothing is held. A true result means the trigger started a
                        // drag this frame, and all hover and trigger handling is skipped.
                        if (findIntersectingDraggingObject(hasRay, handRay))
                        {
                            return true;
                        }
                    }
                }

                // Ghost copies are removed once this hand touches nothing, so a ghost does not
                // outlive the touch that created it.
                clearDraggedObjects();

                // Every flag must start false each frame. The entering, attach and detach
                // decisions below rely only on what this frame's intersection test sets.
                intersectingState.Reset();

                // The sphere contact is checked first and then the ray. handleExitingCondition
                // must follow, because it compares the containing flag just computed against the
                // previous currentInside.
                if (Settings.AllowInteractivity & hasRay)
                {
                    findIntersectingInteractiveObject(interactivityController.getCollidableController(), ref interactiveObject, handRay);
                    handleExitingCondition();
                }

                // Everything below works on the object found this frame. When none was found, the
                // hover clone is torn down in the else branch.
                if (Settings.AllowInteractivity && interactiveObject != null)
                {
                    if (interactiveObject.interactive.shouldShowText())
                    {
                        showHighlightOfInteractiveItem(interactiveObject);
                        highlightShown = true;

                        if (has3dPointer)
                        {
                            showPointer(interactiveObject, handRay, hasRay);
                        }
                    }

                    // Touch-to-execute objects fire as soon as the hand enters them, without a
                    // button. Returning stops the trigger and cancel checks from acting on the
                    // same object again in this frame.
                    if (intersectingState.entering)
                    {
                        if (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToExecute))
                        {
                            enteringSoExecuteInteractivivityOf(interactiveObject);
                            return true;
                        }
                    }

                    // When both detach and attach are set, the hand is switching from one held
                    // pick-up to another. The old one is then dropped with the highlight cleared
                    // for the left side (the argument is !attach, which is false). The new object
                    // is attached right after.
                    if (intersectingState.detach)
                    {
                        detachAttached(!intersectingState.attach);
                    }

                    if (intersectingState.attach)
                    {
                        attachInteractiveObject(interactiveObject);
                    }

                    // Any trigger release on this hand. On Oculus clients, a Start release also
                    // counts, because getTriggerUp returns 1 for it.
                    if (interactivityController.getTriggerUp() != 0)
                    {
                        interactiveObject.rightClicked = interactivityController.isRightController();

                        if (attachedInteractiveObject != null)
                        {
                            triggerHoveredObject(attachedInteractiveObject);
                        }
                        else if (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute)
                            || interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderPlusActionToExecute))
                        {
                            // One-second cooldown. With lastInteraction at 10.0, a release at 10.6
                            // is ignored and one at 11.2 fires.
                            if (Time.time > lastInteraction + 1.0f)
                            {
                                triggerInteractiveObject(interactiveObject);
                            }
                        }

                        return true;
                    }

                    // The cancel button drops the held object, except in a frame where the touch
                    // logic already decided to detach it.
                    if (attachedInteractiveObject != null && intersectingState.detach == false)
                    {
                        if (interactivityController.getCancelClicked())
                        {
                            detachAttached(interactivityController.isRightController());

                            return true;
                        }
                    }
                }
                else
                {
                    // Nothing to interact with, so any leftover hover clone and token highlight
                    // are removed.
                    DestroyCurrentHoverOfInteractiveClone();
                }

                return false;
            }

            /// <summary>
            /// Fires a touch-to-execute object at most once per second, measured from its own
            /// interactionPendingTime. The time is stamped before the handler runs, so re-entry in
            /// the next frames is ignored.
            /// </summary>
            private void enteringSoExecuteInteractivivityOf(InteractiveObject interactiveObject)
            {
                if (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToExecute))
                {
                    DestroyCurrentHoverOfInteractiveClone();

                    // The pending time belongs to the object itself, so the one-second window is
                    // shared by both hands touching the same object.
                    if (Time.time > interactiveObject.interactive.interactionPendingTime + 1.0f)
                    {
                        interactiveObject.interactive.interactionPendingTime = Time.time;
                        interactiveObject.InteractiveObjectEventHandler(interactiveObject, true);
                        interactiveObject.advanceState();
                    }
                }
            }

            /// <summary>
            /// Runs after the intersection test. It raises exiting only when the hand was inside
            /// something last frame and is not containing it now. It then forgets currentInside, so
            /// the next contact counts as entering again.
            /// </summary>
            private void handleExitingCondition()
            {
                if (!intersectingState.containing)
                {
                    if (currentInside != null)
                    {
                        intersectingState.exiting = true;
                    }

                    currentInside = null;
                }
            }

            /// <summary>
            /// Ray and trigger interaction. It records both the manager's and the object's
            /// interaction time before calling the handler. The time on the object also blocks
            /// touch-execute and hover highlight for one second.
            /// </summary>
            private void triggerInteractiveObject(InteractiveObject interactiveObject)
            {
                DestroyCurrentHoverOfInteractiveClone();
                lastInteraction = Time.time;
                interactiveObject.interactive.interactionPendingTime = Time.time;
                InteractiveToken token = interactiveObject.interactive.interactiveToken;
                if (token != null)
                {
                    token.interacted(2.0f);
                }

                interactiveObject.InteractiveObjectEventHandler(interactiveObject, true);//maybe do not reset interaction time if not changing stage, but it would be nice to prevent multiple events from being sent on accident.
            }

            /// <summary>
            /// Applies a held object, or a finish chosen on the menu, to the object this hand has
            /// highlighted. The highlight clone is removed, a hover sound plays, applyTo gets the
            /// highlighted GameObject, and the object's handler fires. Nothing happens without a
            /// highlight for this hand's side.
            /// </summary>
            internal void triggerHoveredObject(InteractiveObject interactiveObject)
            {
                GameObject highlightGO = interactivityController.isRightController() ? EntityManager.Instance.currentHighlightedObjectRH : EntityManager.Instance.currentHighlightedObjectLH;
                if (highlightGO != null)
                {
                    if (interactiveObject != null && interactiveObject.interactive != null)
                    {
                        EntityManager.Instance.DestroyCurrentHighlightClone(interactivityController.isRightController());
                        SoundManager.Instance.playClip(interactiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.Hover);
                        interactiveObject.applyTo(highlightGO);
                        interactiveObject.InteractiveObjectEventHandler(interactiveObject, true);//maybe do not reset interaction time if not changing stage, but it would be nice to prevent multiple events from being sent on accident.
                    }
                }
            }

            /// <summary>
            /// Makes the object this hand's held item. It plays a sound, rumbles, and stamps
            /// attachedTime for the 0.5-second guard. It spawns a copy parented to the controller,
            /// and it plays a drop-and-return animation on the original so the pick-up is visible
            /// in the scene.
            /// </summary>
            private void attachInteractiveObject(InteractiveObject interactiveObject)
            {
                attachedInteractiveObject = interactiveObject;
                attachedInteractiveObject.interactive.setState(0);
                SoundManager.Instance.playClip(attachedInteractiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply2);
                interactivityController.Rumble();
                attachedTime = Time.time;

                // Parenting with worldPositionStays false and then setting the world pose makes
                // the copy start exactly over the original before it animates toward the hand
                // side. The target is x = -0.3 for the right hand and +0.3 for the left.
                ClonedInteractiveObject = Instantiate(attachedInteractiveObject.interactive.gameObject);
                ClonedInteractiveObject.transform.SetParent(interactivityController.getThisDeviceGameObject().transform, false);
                ClonedInteractiveObject.transform.position = attachedInteractiveObject.interactive.gameObject.transform.position;
                ClonedInteractiveObject.transform.rotation = attachedInteractiveObject.interactive.gameObject.transform.rotation;

                AnimateTransform at = ClonedInteractiveObject.AddComponent<AnimateTransform>();
                at.animatePosition(2.0f, new Vector3(interactivityController.isRightController() ? -0.3f : 0.3f, 0f, 0f), Quaternion.identity, false);

                // If the original is already animating, its current target pose is reused instead
                // of its mid-animation transform. The return animation then ends where the earlier
                // one would have ended.
                AnimateTransform animTrans = attachedInteractiveObject.interactive.gameObject.GetComponent<AnimateTransform>();
                Vector3 animPos;
                Quaternion animRot;
                if (animTrans == null)
                {
                    animTrans = attachedInteractiveObject.interactive.gameObject.AddComponent<AnimateTransform>();
                    animPos = attachedInteractiveObject.interactive.gameObject.transform.position;
                    animRot = attachedInteractiveObject.interactive.gameObject.transform.rotation;
                }
                else
                {
                    animPos = animTrans.targetPosition;
                    animRot = animTrans.targetRotation;
                }

                // The original jumps 1.5 units down in world space and turns 180° about its own up
                // axis, then animates back to the pose saved above.
                attachedInteractiveObject.interactive.gameObject.transform.Translate(new Vector3(0f, -1.5f, 0f), Space.World);
                attachedInteractiveObject.interactive.gameObject.transform.Rotate(new Vector3(0f, 180f, 0f), Space.Self);
                animTrans.animatePosition(4.0f, animPos, animRot, true);
            }

            /// <summary>
            /// Only objects that accept ray plus action get the 3D pointer. Touch-only objects show
            /// their highlight without a stick.
            /// </summary>
            internal void showPointer(InteractiveObject interactiveObject, Ray handRay, bool hasRay)
            {
                if (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute))
                {
                    showPointer(handRay, hasRay);
                }
            }

            /// <summary>
            /// Shows the pointer stick from the hand along the ray. It is hidden by
            /// resetIndicatorsUI at the start of each frame, so it shows only in frames where this
            /// is called. It is suppressed outside the Running UI state or while a popup is open,
            /// but only when an HMDUIManager exists.
            /// </summary>
            internal void showPointer(Ray handRay, bool hasRay)
            {
                bool showPointerIfAppStateIsRunning = true;
                if (HMDUIManager.Instance != null)
                {
                    // With no HMDUIManager, the flag stays true and the pointer shows regardless
                    // of UI state.
                    showPointerIfAppStateIsRunning = ApplicationUIState.getState() == UIState.Running && !HMDUIManager.Instance.popupIsVisible();
                }
                if (has3dPointer & hasRay & showPointerIfAppStateIsRunning)
                {
                    for (int i = 0; i < pointerMarker.Length; i++)
                    {
                        pointerMarker[i].transform.position = handRay.origin;

                        if (intersectionPointValid)
                        {
                            // When a hit was recorded this frame, the stick's child is scaled
                            // along y by half the hit distance and centred halfway along the local
                            // z axis. For a hit at 2.0 it gets y scale 1.0 at local z 1.0. Without
                            // a hit, the child keeps its last size.
                            pointerMarker[i].transform.GetChild(0).localScale = new Vector3(0.003f, intersectionPoint.distance / 2.0f, 0.003f);
                            pointerMarker[i].transform.GetChild(0).localPosition = new Vector3(0f, 0f, intersectionPoint.distance / 2.0f);
                        }
                        pointerMarker[i].transform.LookAt(handRay.origin + handRay.direction);
                    }

                    for (int i = 0; i < pointerMarker.Length; i++)
                    {
                        pointerMarker[i].SetActive(true);
                    }
                }
            }

            /// <summary>
            /// Builds the hover highlight for a touchable or ray-actionable object. Pick-up objects
            /// qualify only in state 0. Nothing is shown while something is held or within one
            /// second of the object's last interaction. A new clone is built only when the hovered
            /// object changes, so a steady hover reuses the same clone.
            /// </summary>
            private void showHighlightOfInteractiveItem(InteractiveObject interactiveObject)
            {
                if (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToExecute) ||
                    (interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToPickup) && interactiveObject.interactive.stateIndex == 0) ||
                    interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute) ||
                    interactiveObject.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderPlusActionToExecute))
                {
                    // The highlight is suppressed while this hand is holding anything, so the
                    // applied-target highlight from ReevaluateHoverHighlighting is the only one
                    // shown.
                    if (Time.time > interactiveObject.interactive.interactionPendingTime + 1.0f && attachedInteractiveObject == null)
                    {
                        // Same object as last frame: keep the existing clone rather than
                        // rebuilding it every frame.
                        if (currentHoverOfInteractiveItem == null || currentHoverOfInteractiveItem != interactiveObject.interactive.gameObject)
                        {
                            DestroyCurrentHoverOfInteractiveClone();

                            if (interactiveObject.allowHover)
                            {
                                InteractiveToken token = interactiveObject.interactive.interactiveToken;
                                if (token != null)
                                {
                                    token.showHighlight();
                                }
                                currentHoverOfInteractiveItem = interactiveObject.interactive.gameObject;
                                interactivityController.Rumble();

                                // The clone is given the Ignore Raycast layer and its
                                // InteractiveObjectBehavior is removed. Rays then pass through it,
                                // and the sphere trigger will not treat it as a second interactive
                                // object.
                                currentHoverOfInteractiveItemClone = Instantiate(interactiveObject.interactive.gameObject);
                                currentHoverOfInteractiveItemClone.layer = LayerMask.NameToLayer("Ignore Raycast");
                                InteractiveObjectBehavior interactiveObjectBehavior = currentHoverOfInteractiveItemClone.GetComponent<InteractiveObjectBehavior>();
                                if (interactiveObjectBehavior != null)
                                {
                                    Destroy(interactiveObjectBehavior);
                                }

                                currentHoverOfInteractiveItemClone.transform.position = currentHoverOfInteractiveItem.transform.position;
                                currentHoverOfInteractiveItemClone.transform.rotation = currentHoverOfInteractiveItem.transform.rotation;

                                // Each renderer gets the highlight material with its original main
                                // texture copied across. Child renderers are also moved to Ignore
                                // Raycast, because the layer set above applies only to the root.
                                MeshRenderer[] mrs = currentHoverOfInteractiveItemClone.GetComponentsInChildren<MeshRenderer>();
                                if (mrs != null)
                                {
                                    for (int i = 0; i < mrs.Length; i++)
                                    {
                                        MeshRenderer mr = mrs[i];
                                        Texture oldTexture = mr.material.mainTexture;
                                        // The highlight material is loaded from Resources once per
                                        // renderer. Assigning it through mr.material gives each
                                        // renderer its own instance, so the SetTexture on the next
                                        // line affects only this renderer.
                                        mr.material = Resources.Load("Materials/ice_highlight_v2", typeof(Material)) as Material;
                                        mr.material.SetTexture("_MainTex", oldTexture);
                                        mr.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
                                    }
                                }
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Two-stage search. First the object touched by the hand sphere, recorded by OnTrigger
            /// callbacks in collidableController, is checked against the touch interaction types.
            /// If that finds nothing, a ray search follows. A touched pick-up decides attach or
            /// detach, and a touched execute object decides entering and containing.
            /// hostOnlyControl objects are taken only on the host.
            /// </summary>
            private void findIntersectingInteractiveObject(CollidableController collidableController, ref InteractiveObject interactiveObject, Ray handRay)
            {
                bool found = false;
                // currentColliderWithSphere is the GameObject carrying the
                // InteractiveObjectBehavior, as stored by
                // determineIfCollidedWithInteractiveObject.
                if (collidableController != null && collidableController.currentColliderWithSphere != null)
                {
                    InteractiveObjectBehavior iob = collidableController.currentColliderWithSphere.GetComponent<InteractiveObjectBehavior>();
                    if (iob != null)
                    {
                        InteractiveObject io = iob.interactiveObject;
                        if (attachedInteractiveObject == null || attachedInteractiveObject != null)
                        {
                            // Enforces the 0.5-second guard after any attach or detach, so a hand
                            // still inside the same collider does not toggle the pick-up every
                            // frame.
                            if (Time.time > attachedTime + 0.5)
                            {
                                if (io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToPickup) ||
                                    io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToExecute) ||
                                    io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderPlusActionToExecute))
                                {
                                    // A touch puts the hit point 0.15 ahead of the controller
                                    // along the ray and marks the distance as 0, the closest
                                    // possible.
                                    if (!io.hostOnlyControl || (io.hostOnlyControl && Settings.isHost))
                                    {
                                        interactiveObject = io;
                                        intersectingState.interactiveHit = handRay.origin + handRay.direction * AVOID_COLLISION_WITH_CONTROLLER;
                                        intersectingState.minDistance = 0f;

                                        // Pick-up rules: touching a different object while holding
                                        // one swaps them (detach and attach), touching with an
                                        // empty hand attaches, and touching the held object drops
                                        // it.
                                        if (io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToPickup))
                                        {
                                            //highlight the item to attach
                                            if (attachedInteractiveObject != null && attachedInteractiveObject != interactiveObject)
                                            {
                                                intersectingState.detach = true;
                                                intersectingState.attach = true;
                                            }
                                            else if (attachedInteractiveObject == null)
                                            {
                                                intersectingState.attach = true;
                                            }
                                            else if (attachedInteractiveObject == interactiveObject)
                                            {
                                                intersectingState.detach = true;
                                            }
                                            found = true;
                                        }
                                        else if (attachedInteractiveObject == null)
                                        {
                                            if (io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderToExecute) ||
                                                io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.HandTouchesColliderPlusActionToExecute))
                                            {
                                                // Entering is raised when the hand was inside
                                                // nothing before or inside a different object. It
                                                // fires the touch action once per new contact, not
                                                // once per frame.
                                                if (currentInside == null)
                                                {
                                                    intersectingState.entering = true;
                                                }

                                                if (currentInside != io.interactive.gameObject && currentInside != io.interactive.gameObject)
                                                {
                                                    intersectingState.entering = true;
                                                }

                                                currentInside = io.interactive.gameObject;
                                                intersectingState.containing = true;

                                                found = true;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The ray search also runs outside NormalMode when token picking is allowed.
                // Otherwise only NormalMode casts.
                if (!found)
                {
                    if (allowIntersectToken || HandControllerInput.interactionMode == InteractionMode.NormalMode)
                    {
                        findRayIntersectingInteractiveObject(ref interactiveObject, handRay, allowIntersectIOB, allowIntersectToken, this);
                    }
                }
            }

            /// <summary>
            /// Walks along the ray, stepping 0.003 past every hit whose collider has no enabled
            /// Renderer, until it reaches a visible object. That object becomes this hand's
            /// highlight target in EntityManager. If none is found within the 100-unit casts, the
            /// hand's highlight clone is removed. The last RaycastHit is returned.
            /// </summary>
            private RaycastHit ReevaluateHoverHighlighting(Ray handRay)
            {
                RaycastHit hit;
                Ray ray = new Ray();

                ray.origin = handRay.origin + handRay.direction * AVOID_COLLISION_WITH_CONTROLLER;
                ray.direction = handRay.direction;

                // The mask excludes the Chaperone layer and layer 2, Unity's built-in Ignore
                // Raycast, so the hover clones and guard boundaries are skipped.
                int mask = 1 << chaperoneLayer;
                mask = ~mask;
                mask &= ~(1 << 2);

                bool found = false;
                // Each loop casts again from just beyond the previous hit. The loop ends when a
                // cast misses or a visible renderer is found.
                while (Physics.Raycast(ray, out hit, 100f, mask))
                {
                    Renderer r = hit.collider.gameObject.GetComponent<Renderer>();
                    if (r != null && r.enabled)
                    {
                        GameObject o = hit.collider.gameObject;
                        EntityManager.Instance.highlightGameObject(o, interactivityController.isRightController());
                        found = true;
                        break;
                    }
                    ray.origin = hit.point + ray.direction * 0.003f;
                }

                if (!found)
                {
                    EntityManager.Instance.DestroyCurrentHighlightClone(interactivityController.isRightController());
                }

                return hit;
            }

            /// <summary>
            /// Removes the hover clone and all token highlights and forgets the hovered item. It is
            /// safe to call every frame when nothing is hovered.
            /// </summary>
            private void DestroyCurrentHoverOfInteractiveClone()
            {
                InteractiveToken.hideHighlights();

                // Unity destroys objects at the end of the frame. The name suffix marks a clone as
                // already queued, so a later call holding the same reference does not destroy it
                // again.
                if (currentHoverOfInteractiveItemClone != null && !currentHoverOfInteractiveItemClone.name.EndsWith("__Destroy__"))
                {
                    currentHoverOfInteractiveItemClone.name += "__Destroy__";
                    Destroy(currentHoverOfInteractiveItemClone);
                    currentHoverOfInteractiveItemClone = null;
                }
                currentHoverOfInteractiveItem = null;
            }

            /// <summary>
            /// Requires both attachedInteractiveObject and ClonedInteractiveObject to be set, since
            /// both are dereferenced. It returns the object to state 0, removes this side's
            /// highlight clone and destroys the copy on the controller. It restarts the 0.5-second
            /// contact guard, so the hand does not immediately pick the object up again.
            /// </summary>
            internal void detachAttached(bool isRightController, bool playAudio = true)
            {
                if (playAudio)
                {
                    SoundManager.Instance.playClip(attachedInteractiveObject.interactive.GetComponent<AudioSource>(), SoundManager.ClipChoice.Woosh);
                }
                attachedInteractiveObject.interactive.setState(0);
                EntityManager.Instance.DestroyCurrentHighlightClone(isRightController);
                attachedInteractiveObject = null;
                ClonedInteractiveObject.name += "__Destroy__";
                Destroy(ClonedInteractiveObject);
                attachedTime = Time.time;
            }

            /// <summary>
            /// Creates the single pointer stick from the calibration prefab once. Later calls reuse
            /// the existing array.
            /// </summary>
            internal void createIndicatorsUI()
            {
                if (has3dPointer)
                {
                    if (pointerMarker == null)
                    {
                        pointerMarker = new GameObject[1];
                        for (int i = 0; i < pointerMarker.Length; i++)
                        {
                            pointerMarker[i] = Instantiate(Calibration.Instance.PointerStickPrefab);
                        }
                    }
                }
            }
            /// <summary>
            /// Hides the pointer and forgets the intersection point. The owning controller calls it
            /// at the start of every Update, so the pointer shows only in frames that call
            /// showPointer again.
            /// </summary>
            internal void resetIndicatorsUI()
            {
                intersectionPointValid = false;

                if (has3dPointer)
                {
                    if (pointerMarker != null)
                    {
                        for (int i = 0; i < pointerMarker.Length; i++)
                        {
                            if (pointerMarker[i] != null)
                            {
                                pointerMarker[i].SetActive(false);
                            }
                        }
                    }
                }
            }

            /// <summary>
            /// Semi-transparent ghost copy that follows the hand during a drag. The real entity's
            /// renderers are hidden while it exists.
            /// </summary>
            GameObject draggingObject;
            /// <summary>
            /// EntityManager id of the entity being dragged. 0 means no drag candidate.
            /// </summary>
            private long draggableObjectId;

            /// <summary>
            /// Hand ray origin and ghost position captured when the trigger was pressed. The drag
            /// offset is measured from these values.
            /// </summary>
            private Vector3 initialDraggingPos;
            private Vector3 initialDraggingObjectPos;
            private Vector3 worldDraggingVec;
            private Vector3 localDraggingVec;

            private InteractivityController interactivityController;

            /// <summary>
            /// Every ghost this manager has spawned. clearDraggedObjects destroys them all once the
            /// hand touches nothing.
            /// </summary>
            private List<GameObject> draggedObjects = new List<GameObject>();

            /// <summary>
            /// Dominant hand only. With the trigger released, it tracks which unlocked draggable
            /// entity this hand's side is touching and swaps the ghost whenever that changes. With
            /// the trigger held and a ghost ready, it locks the entity's DraggableComponent, sets
            /// the shared mode to Dragging, records the start positions and returns true.
            /// </summary>
            public bool findIntersectingDraggingObject(bool hasRay, Ray handRay)
            {
                bool triggerHeld = interactivityController.getTrigger() != 0;

                // A drag starts only if a ghost was prepared in an earlier frame, while the
                // trigger was up. Pressing the trigger first and then touching never starts a
                // drag.
                if (triggerHeld && interactivityController.isDominantHand() && hasRay && draggingObject != null && draggableObjectId != 0L)
                {
                    if(EntityManager.Instance.Entities.ContainsKey(draggableObjectId))
                    {
                        DraggableComponent comp = EntityManager.Instance.Entities[draggableObjectId].GetComponent<DraggableComponent>();
                        if (comp != null)
                        {
                            comp.IsLocked = true;
                            interactionMode = InteractionMode.Dragging;

                            initialDraggingObjectPos = draggingObject.transform.position;
                            initialDraggingPos = handRay.origin;

                            interactivityController.GoToHandAnimationState(HandAnimationState.Grabbing);
                            return true;
                        }
                    }
                }

                // Candidate tracking while the trigger is up. The id stays 0 when the touched
                // object has no DraggableComponent or is locked, for example by another drag.
                if (!triggerHeld && interactivityController.isDominantHand() && hasRay)
                {
                    if (interactivityController.isRightController())
                    {
                        long id = 0L;
                        if (UserInteractionManager.Instance.RightTouchedObject != null)
                        {
                            DraggableComponent comp0 = UserInteractionManager.Instance.RightTouchedObject.GetComponent<DraggableComponent>();

                            if (comp0 != null && !comp0.IsLocked)
                            {
                                id = UserInteractionManager.Instance.RightTouchedObject.GetComponent<EntityComponent>().Id;
                            }
                        }

                        // Only a change of candidate causes a rumble and rebuilds the ghost.
                        // Hovering over the same entity keeps the current ghost.
                        if (id != draggableObjectId)
                        {
                            interactivityController.Rumble();
                            clearDraggingObject();
                            if (UserInteractionManager.Instance.RightTouchedObject != null)
                            {
                                createDraggingObject(UserInteractionManager.Instance.RightTouchedObject);
                            }
                        }
                    }
                    else if (!interactivityController.isRightController())
                    {
                        long id = 0L;
                        if (UserInteractionManager.Instance.LeftTouchedObject != null)
                        {
                            DraggableComponent comp0 = UserInteractionManager.Instance.LeftTouchedObject.GetComponent<DraggableComponent>();
                            if (comp0 != null && !comp0.IsLocked)
                            {
                                id = UserInteractionManager.Instance.LeftTouchedObject.GetComponent<EntityComponent>().Id;
                            }
                        }

                        if (id != draggableObjectId)
                        {
                            interactivityController.Rumble();
                            clearDraggingObject();
                            if (UserInteractionManager.Instance.LeftTouchedObject != null)
                            {
                                createDraggingObject(UserInteractionManager.Instance.LeftTouchedObject);
                            }
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Runs every frame of the normal path. It leaves ghosts alone while this hand's side
            /// still touches something.
            /// </summary>
            private void clearDraggedObjects()
            {
                if ((interactivityController.isRightController() && UserInteractionManager.Instance.RightTouchedObject == null) ||
                    (!interactivityController.isRightController() && UserInteractionManager.Instance.LeftTouchedObject == null))
                {
                    foreach (GameObject dob in draggedObjects)
                    {
                        Debug.Log("Clearing dragging object!" + dob.name);
                        Destroy(dob);
                    }
                    draggedObjects.Clear();
                }
            }

            /// <summary>
            /// Per-frame drag update, dominant hand only. The hand's displacement is limited to the
            /// entity's allowed axes, the ghost is moved and its pose is streamed to peers. When
            /// the trigger is released, the mode returns to NormalMode, a move command is sent in
            /// origin-local space, the real entity is placed at the ghost position, and the ghost
            /// is cleared.
            /// </summary>
            internal void handleDraggingMode(bool hasRay, Ray handRay)
            {
                if (!interactivityController.isDominantHand())
                {
                    return;
                }

                if(draggingObject == null || draggableObjectId == 0L)
                {
                    return;
                }

                bool triggerHeld = interactivityController.getTrigger() != 0;

                if (hasRay)
                {
                    // Displacement of the hand since the drag began. Without a ray this frame, the
                    // previous value is kept for the release step.
                    worldDraggingVec = handRay.origin - initialDraggingPos;

                    if (EntityManager.Instance.Entities.ContainsKey(draggableObjectId))
                    {
                        DraggableComponent comp = EntityManager.Instance.Entities[draggableObjectId].gameObject.GetComponent<DraggableComponent>();

                        Vector3 constrainedVec = new Vector3(0f, 0f, 0f);
                        if (comp != null)
                        {
                            // Sum of projections onto the three drag axes. With dragVectorX =
                            // (1,0,0), dragVectorY = zero and dragVectorZ = (0,0,1), a hand move
                            // of (0.2, 0.1, 0.3) becomes (0.2, 0, 0.3).
                            constrainedVec += Vector3.Project(worldDraggingVec, comp.dragVectorX);
                            constrainedVec += Vector3.Project(worldDraggingVec, comp.dragVectorY);
                            constrainedVec += Vector3.Project(worldDraggingVec, comp.dragVectorZ);

                            worldDraggingVec = constrainedVec;
                            draggingObject.transform.position = initialDraggingObjectPos + worldDraggingVec;

                            EntityDragDatum datum = new EntityDragDatum(
                                draggableObjectId,
                                draggingObject.transform.position,
                                draggingObject.transform.rotation
                                );
                            // A live pose update is sent every frame while dragging. The move
                            // command on release is what commits the position.
                            MultiplayerManager.Instance.centralizedTelemetryService.SendSelfPacket(datum);
                        }
                        else
                        {
                            clearDraggingObject();
                            interactionMode = InteractionMode.NormalMode;
                        }
                    }
                    else
                    {
                        clearDraggingObject();
                        interactionMode = InteractionMode.NormalMode;
                    }
                }

                // Release ends the drag in this frame. If the entity vanished or lost its
                // DraggableComponent, the ghost was already cleared above, so the command and
                // copy-back are skipped.
                if (!triggerHeld)
                {
                    interactionMode = InteractionMode.NormalMode;

                    GameObject go = ICEscapesManager.Instance.getIceScapesOriginObject();
                    // The command carries the offset in the local space of the scene origin
                    // object, not in world space.
                    worldDraggingVec = go.transform.InverseTransformVector(worldDraggingVec);

                    if (draggingObject != null && draggableObjectId != 0L)
                    {
                        MoveEntityCommandInvoker mi = (MoveEntityCommandInvoker)ConnectionManager.Instance.getCommand(typeof(MoveEntityCommandInvoker));
                        mi.moveEntity(draggableObjectId, worldDraggingVec);
                    }

                    interactivityController.GoToHandAnimationState(HandAnimationState.Neutral);

                    // The real entity is moved locally at once, so it appears in place before any
                    // server echo. This happens only if the ghost actually moved from where it
                    // started.
                    if (draggableObjectId != 0L && EntityManager.Instance.Entities.ContainsKey(draggableObjectId))
                    {
                        GameObject otherBoardGO = EntityManager.Instance.Entities[draggableObjectId].gameObject;
                        if (draggingObject != null)
                        {
                            if (draggingObject.transform.position != initialDraggingObjectPos)
                            {
                                otherBoardGO.transform.position = draggingObject.transform.position;
                            }
                        }
                    }

                    clearDraggingObject();
                }
                else
                {
                    interactivityController.GoToHandAnimationState(HandAnimationState.Grabbing);
                }
            }

            /// <summary>
            /// Undoes createDraggingObject. It shows the real entity's renderers again, destroys
            /// the ghost, removes it from the tracking list, and resets the id so no candidate
            /// remains.
            /// </summary>
            private void clearDraggingObject()
            {
                if (draggableObjectId != 0L && EntityManager.Instance.Entities.ContainsKey(draggableObjectId))
                {
                    Renderer[] rs = EntityManager.Instance.Entities[draggableObjectId].gameObject.GetComponentsInChildren<Renderer>();
                    foreach (Renderer r in rs)
                    {
                        r.enabled = true;
                    }

                    draggableObjectId = 0L;
                }
                
                if (draggingObject != null)
                {
                    Destroy(draggingObject);
                    draggedObjects.Remove(draggingObject);
                    draggingObject = null;
                }
            }

            /// <summary>
            /// Requires an EntityComponent on the touched object. The ghost is a clone under the
            /// same parent, so it starts at the same pose.
            /// </summary>
            private void createDraggingObject(GameObject draggable)
            {
                draggableObjectId = draggable.GetComponent<EntityComponent>().Id;
                draggingObject = GameObject.Instantiate(draggable, draggable.transform.parent);
                initialDraggingObjectPos = draggingObject.transform.position;
                draggedObjects.Add(draggingObject);

                // The real entity is hidden so that only the ghost is seen while a candidate is
                // selected or being dragged.
                Renderer[] rs = draggable.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rs)
                {
                    r.enabled = false;
                }

                Renderer[] rs2 = draggingObject.GetComponentsInChildren<Renderer>();
                foreach (Renderer r in rs2)
                {
                    r.material = EntityManager.Instance.HighlightMaterial;
                }

                // The ghost's mesh colliders are destroyed so it cannot be touched or hit by rays
                // while it is where the real entity was.
                MeshCollider[] cols = draggingObject.GetComponentsInChildren<MeshCollider>();
                foreach (MeshCollider col in cols)
                {
                    Destroy(col);
                }
            }
        }

        /// <summary>
        /// Animator trigger hashes. Start fills them with the Right or Left variants.
        /// </summary>
        private int GRAB_HASH;
        private int POINT_HASH;
        private int NEUTRAL_HASH;

        public enum HandAnimationState
        {
            Neutral,
            Pointing,
            Grabbing
        }

        public enum InteractionMode
        {
            Calibrating,
            NormalMode,
            ChangingFinishes,
            MeasuringTool,
            ManufacturingInfo,
            Dragging
        }

        public enum ThumbstickDirectionPressed
        {
            ThumbstickNone,
            ThumbstickLeft,
            ThumbstickRight,
            ThumbstickUp,
            ThumbstickDown
        }

        /// <summary>
        /// Cached SteamVR tracked object. getTrackedObject looks it up lazily and may add one.
        /// </summary>
        private SteamVR_TrackedObject trackedObj;
        public Transform HandOffset;
        public Transform MenuAnchorPoint;
        public GameObject TouchableMenuPrefab;
        public Animator HandAnimator;
        public Transform PointerPosition;
        private bool _isRightController;
        public HandControllerInput OtherController;
        /// <summary>
        /// Last text written to the floating panel. The Text component is updated only when the
        /// message changes.
        /// </summary>
        private string lastMessage = "";
        internal bool isAvatarHand;
        private int sourceStatesIndex = -1;
        private int sourceStatesOtherIndex = -1;
        private bool controllerVisibility = true;
        /// <summary>
        /// DateTime ticks when the controller was last inside the camera viewport. It is used on
        /// WMR only.
        /// </summary>
        private long lastTimeInView = 0L;
        /// <summary>
        /// Example: 5.0 seconds × 10,000,000 ticks per second = 50,000,000 ticks out of view before
        /// telemetry for this hand stops.
        /// </summary>
        private static readonly float TimeToDisappear = 5.0f; // number of seconds before marked for disappearance

        private HandAnimationState currentState;
        private bool _isDominantHand;
        private TouchableMenu menuInstance;
        private GameObject[] arcMarker;
        private GameObject cannotJump;
        private GameObject pointerArrowMarker;
        private bool intersectsFloor;
        private float periodicCheckupTime;
        /// <summary>
        /// Last seen count of registered interactive objects. It is kept only to log when the count
        /// changes.
        /// </summary>
        private int thresholdInteractivity;
        private InteractivityManager interactivityManager;
        private bool otherControllerNullMessage;
        private bool isDominantLeftHanded;
        /// <summary>
        /// Per-frame release flags and their held companions for ANDROID_VR.
        /// controllerHealthCheckup recomputes them through trackRelease, and getTriggerUp,
        /// getCancelClicked, getGoToStageButtonUp and getMenuUp read them.
        /// </summary>
        private bool rightTriggerUpThisFrame;
        private bool leftTriggerUpThisFrame;
        private bool rightTriggerPress;
        private bool leftTriggerPress;
        private bool rightGripUpThisFrame;
        private bool leftGripUpThisFrame;
        private bool rightGripPress;
        private bool leftGripPress;
        private bool button_B_UpThisFrame;
        private bool button_B_Press;
        private bool start_UpThisFrame;
        private bool start_Press;
        /// <summary>
        /// thumbstickUpPressed is held while the stick points up, and the released flag is true for
        /// one frame after. thumbstickUpMode is set by checkForTransitioning and cleared when the
        /// stick returns to centre.
        /// </summary>
        private bool thumbstickUpReleasedThisFrame;
        private bool thumbstickUpPressed;
        private ThumbstickDirectionPressed lastUsedThumbstickPressed;
        private bool thumbstickUpMode;
        private float maxDist;
        private float animateStageStartTime;
        private Vector3 startStagePosition;
        /// <summary>
        /// Per-side UI raycast results read by setHandReticlePosition on SteamVR.
        /// </summary>
        private RaycastResult rightReticlePos;
        private RaycastResult leftReticlePos;
        private int uiLayerMask;
        /// <summary>
        /// Length in seconds of the teleport stage animation in animateStageTransform.
        /// </summary>
        private float duration = 0.125f;

        internal static readonly string CALIBRATION_ROTATION_ANGLE = "HMD_CALIBRATION_ROTATION_ANGLE";
        internal static readonly string CALIBRATION_OFFSET = "HMD_CALIBRATION_OFFSET";

        public static GameObject canvasObject = null;
        public static GameObject originObject = null;
        public static GameObject secondObject = null;

        /// <summary>
        /// Statics shared by both hands. chaperoneLayer is excluded from rays. The calibration
        /// flags and times drive the two-point floor calibration, and stepCalibrationButtonClicked,
        /// which is static, advances it.
        /// </summary>
        private static int chaperoneLayer = -1;
        public static bool startControllerCalibrationProcess = false;
        private static bool calibratingOrigin = false;
        private static bool calibrating2ndPoint = false;
        private static Vector3 firstPosition = Vector3.zero;
        private static float calibrating1stPointTime = 0f;
        private static float calibrating2ndPointTime = 0f;
        private static float calibratingFinishTime = 0f;

        private Color arcColor = new Color(0.5f, 0.85f, 0.95f);
        private static Plane floorPlane = new Plane(Vector3.up, Vector3.zero);
        /// <summary>
        /// Shared by both controllers, so a mode change made by either hand (for example Dragging
        /// or Calibrating) changes what both hands do in their next Update.
        /// </summary>
        internal static InteractionMode interactionMode = InteractionMode.NormalMode;
        /// <summary>
        /// Written by the dominant hand each frame for other components: the pointer position and
        /// the nearest curved UI canvas hit, if any.
        /// </summary>
        internal static Vector3 dominantPointerPosition = Vector3.zero;
        internal static Vector3 closestDominantPointerPosition = Vector3.zero;
        internal static CurvedUISettings dominantCurvedUIIntersected = null;
        private static bool animatingStage = false;
        /// <summary>
        /// Holds the interactive object touched by this hand's trigger sphere, written by the
        /// OnTrigger callbacks below.
        /// </summary>
        private CollidableController collidableController = new CollidableController();

        public void setIsRightController(bool isRight)
        {
            _isRightController = isRight;
        }

        public bool isRightController()
        {
            return _isRightController;
        }

        public bool isDominantHand()
        {
            return _isDominantHand;
        }

        /// <summary>
        /// Caches the tracked object and ensures an AudioSource exists at volume 0.1 for the sounds
        /// played through GetComponent&lt;AudioSource&gt;().
        /// </summary>
        private void Awake()
        {
            Debug.Log("HandControllerInput Awake 1 of 2");

            trackedObj = GetComponent<SteamVR_TrackedObject>();
            AudioSource source = GetComponent<AudioSource>();
            if (source == null)
            {
                source = gameObject.AddComponent<AudioSource>();
            }
            source.volume = 0.1f;
            
            Debug.Log("HandControllerInput Awake 2 of 2");
        }

        /// <summary>
        /// One-time setup. It picks the side and animator hashes, creates the InteractivityManager
        /// and indicator objects, and sets dominance from the handedness setting. It adds a
        /// kinematic Rigidbody and trigger sphere for touch detection, configures the touch
        /// detector, builds the UI layer mask and registers for UI state changes.
        /// </summary>
        private void Start()
        {
            Debug.Log("HandControllerInput Start 1 of 2");
            
            // Stored in a static, so the last hand to start sets it for both. Both hands see the
            // same layer name.
            chaperoneLayer = LayerMask.NameToLayer("Chaperone");

            // The side comes only from the GameObject name: any name containing "right" in any
            // case counts as right, and anything else is left.
            if (gameObject.name.ToLower().Contains("right"))
            {
                _isRightController = true;

                GRAB_HASH = Animator.StringToHash("RightGrab");
                POINT_HASH = Animator.StringToHash("RightPoint");
                NEUTRAL_HASH = Animator.StringToHash("RightNeutral");
            }
            else
            {
                GRAB_HASH = Animator.StringToHash("LeftGrab");
                POINT_HASH = Animator.StringToHash("LeftPoint");
                NEUTRAL_HASH = Animator.StringToHash("LeftNeutral");
            }

            interactivityManager = new InteractivityManager(this);

            createIndicatorsUI();
            currentState = HandAnimationState.Neutral;

            isDominantLeftHanded = Settings.isLeftHanded;
            // The right hand is dominant unless the user is left-handed. controllerHealthCheckup
            // repeats this whenever the setting changes.
            SetDominant((_isRightController && Settings.isLeftHanded == false) ||
                        (!_isRightController && Settings.isLeftHanded == true));

            /* Controller transform has a position offset to allow any arbitrary hand offset */
            if (HandOffset != null)
            {
                HandOffset.localPosition = HandOffsetVector;
                HandOffset.localRotation = HandOffsetRotation;
            }

            // Unity sends trigger events only when one of the colliders has a Rigidbody. A
            // kinematic one without gravity allows this while the tracked pose still drives the
            // transform.
            if (gameObject.GetComponent<Rigidbody>() == null)
            {
                Rigidbody r = gameObject.AddComponent<Rigidbody>();
                r.useGravity = false;
                r.isKinematic = true;
            }

            // Touch sphere of radius 0.05, shifted 0.025 toward the palm side (negative x for
            // right, positive x for left) and 0.04 back.
            if (gameObject.GetComponent<SphereCollider>() == null)
            {
                SphereCollider c = gameObject.AddComponent<SphereCollider>();
                c.isTrigger = true;
                c.radius = 0.05f;
                c.center = new Vector3(_isRightController ? -0.025f : 0.025f, 0, -0.04f);
            }

            WMRHandCollision touchDetector = gameObject.GetComponent<WMRHandCollision>();
            if (touchDetector == null)
            {
                touchDetector = gameObject.AddComponent<WMRHandCollision>();
                
            }
            touchDetector.IsRightHanded = _isRightController;
            
            isVisible = true;

            // Bit mask of the UI and UI2 layers used when raycasting curved canvases in Update.
            uiLayerMask = (1 << LayerMask.NameToLayer("UI")) | (1 << LayerMask.NameToLayer("UI2"));

            ApplicationUIState.registerUIStateChangeListener(this);

            Debug.Log("HandControllerInput : " + (_isRightController ? "Right" : "Left") + " Started.");
            
            Debug.Log("HandControllerInput Start 2 of 2");
        }

        internal void setDominantHandPointing()
        {
            if(_isDominantHand)
            {
                GoToHandAnimationState(HandAnimationState.Pointing);
            }
        }

        internal void setDominantHandNeutral()
        {
            if (_isDominantHand)
            {
                GoToHandAnimationState(HandAnimationState.Neutral);
            }
        }

        /// <summary>
        /// Finds the SteamVR tracked object on this GameObject, then on its parent, and adds a new
        /// one as a last resort, so SteamVR callers always get a non-null component.
        /// </summary>
        public SteamVR_TrackedObject getTrackedObject()
        {
            if (null == trackedObj)
            {
                trackedObj = GetComponent<SteamVR_TrackedObject>();
            }

            if (null == trackedObj)
            {
                trackedObj = this.transform.parent.GetComponent<SteamVR_TrackedObject>();
            }

            if (null == trackedObj)
            {
                trackedObj = gameObject.AddComponent<SteamVR_TrackedObject>();
            }

            return trackedObj;
        }

        public HandControllerInput getHandControllerInput()
        {
            return this;
        }

        /// <summary>
        /// Menu button release for SteamVR and Oculus. ANDROID_VR uses the Start release tracked in
        /// controllerHealthCheckup. WMR and other clients always return false.
        /// </summary>
        private bool getMenuUp()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    return device.GetPressUp(SteamVR_Controller.ButtonMask.ApplicationMenu);
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                if(ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
                {
                    return start_UpThisFrame;
                }
                else
                {
                    return OVRInput.GetUp(OVRInput.Button.Start);
                }
            }
            return false;
        }

        private bool getDeviceCalibrateUp()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    return device.GetTouchUp(SteamVR_Controller.ButtonMask.Trigger);
                }
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT || ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                bool rightButtonpressed = _isRightController && OVRInput.GetUp(OVRInput.Button.SecondaryIndexTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger);

                return rightButtonpressed || leftButtonpressed;
            }
            return false;
        }

        /// <summary>
        /// Stage-change button (grip) released this frame: 1 for right, -1 for left, 0 otherwise.
        /// handleNormalMode passes the value to goToNextStage.
        /// </summary>
        private int getGoToStageButtonUp()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return WMRGraspedUp();
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    if (device.GetPressUp(SteamVR_Controller.ButtonMask.Grip))
                    {
                        return (_isRightController) ? 1 : -1;
                    }
                }
            }
            else if(ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                if (_isRightController && rightGripUpThisFrame)
                {
                    return 1;
                }
                else if (!_isRightController && leftGripUpThisFrame)
                {
                    return -1;
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.GetUp(OVRInput.Button.SecondaryHandTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger);

                if (rightButtonpressed)
                {
                    return 1;
                }
                else if (leftButtonpressed)
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Four-way reading of this hand's stick with a 0.5 dead zone. x is tested before y, so a
        /// diagonal such as (0.6, 0.6) counts as Right.
        /// </summary>
        private ThumbstickDirectionPressed getThumbstickPressed()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.isOculusClient(true))
            {
                Vector2 vec = Vector2.zero;

                if (!_isRightController)
                {
                    vec = OVRInput.Get(OVRInput.Axis2D.PrimaryThumbstick);
                }
                else
                {
                    vec = OVRInput.Get(OVRInput.Axis2D.SecondaryThumbstick);
                }

                // Same thresholds as the SteamVR branch below, so both platforms share identical
                // stage rotation and teleport behaviour.
                if (vec.x < -0.5)
                {
                    return ThumbstickDirectionPressed.ThumbstickLeft;
                }
                else if (vec.x > 0.5)
                {
                    return ThumbstickDirectionPressed.ThumbstickRight;
                }
                else if (vec.y < -0.5)
                {
                    return ThumbstickDirectionPressed.ThumbstickDown;
                }
                else if (vec.y > 0.5)
                {
                    return ThumbstickDirectionPressed.ThumbstickUp;
                }
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    Vector2 vec = device.GetAxis(Valve.VR.EVRButtonId.k_EButton_Axis2);
                    if (vec.x < -0.5)
                    {
                        return ThumbstickDirectionPressed.ThumbstickLeft;
                    }
                    else if (vec.x > 0.5)
                    {
                        return ThumbstickDirectionPressed.ThumbstickRight;
                    }
                    else if (vec.y < -0.5)
                    {
                        return ThumbstickDirectionPressed.ThumbstickDown;
                    }
                    else if (vec.y > 0.5)
                    {
                        return ThumbstickDirectionPressed.ThumbstickUp;
                    }
                }
            }
            return ThumbstickDirectionPressed.ThumbstickNone;
        }

        //this returns true if the touchpad, not the trigger like geTriggerUp seems to return
        internal bool isTouchPadPressed()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.Get(OVRInput.RawButton.A);
                bool leftButtonpressed = !_isRightController && OVRInput.Get(OVRInput.RawButton.X);

                if (rightButtonpressed || leftButtonpressed)
                {
                    return true;
                }
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)trackedObj.index);
                if (device != null)
                {
                    if (device.GetPress(SteamVR_Controller.ButtonMask.Touchpad))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Cancel press for dropping a held object: grip release on this hand, and on Oculus also a
        /// D-pad down release. On WMR, WMRGraspedUp returns 0, so this is false there.
        /// </summary>
        public bool getCancelClicked()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return WMRGraspedUp() != 0;
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    if (device.GetPressUp(SteamVR_Controller.ButtonMask.Grip))
                    {
                        return (_isRightController) ? true : false;
                    }
                }
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                if (_isRightController && rightGripUpThisFrame)
                {
                    return true;
                }
                else if (!_isRightController && leftGripUpThisFrame)
                {
                    return true;
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.GetUp(OVRInput.Button.SecondaryHandTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.GetUp(OVRInput.Button.PrimaryHandTrigger);

                if (rightButtonpressed)
                {
                    return true;
                }
                else if (leftButtonpressed)
                {
                    return true;
                }

                if (OVRInput.GetUp(OVRInput.Button.DpadDown))
                {
                    return true;
                }
            }
            return false;
        }

        private int WMRGraspedUp()
        {
            return 0;
        }

        private int WMRTriggerUp()
        {
            return 0;
        }

        private int WMRTrigger()
        {
            return 0;
        }

        /// <summary>
        /// Light haptic pulse on Oculus clients. The haptics component is added on first use with
        /// this hand's controller mask. Other clients get no vibration.
        /// </summary>
        public void Rumble()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.isOculusClient(true))
            {
                OculusControllerHaptics haptics = gameObject.GetComponent<OculusControllerHaptics>();
                if (haptics == null)
                {
                    haptics = gameObject.AddComponent<OculusControllerHaptics>();
                    if (_isRightController)
                        haptics.controllerMask = OVRInput.Controller.RTouch;
                    else
                        haptics.controllerMask = OVRInput.Controller.LTouch;
                }

                haptics.Vibrate(OculusControllerHaptics.VibrationForce.Light);
            }
        }

        /// <summary>
        /// Trigger released this frame: 1 right, -1 left, 0 none. SteamVR reads the device,
        /// ANDROID_VR reads the tracked release flags, and other Oculus clients read OVRInput.
        /// </summary>
        public int getTriggerUp()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return 0;
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    if (device.GetPressUp(SteamVR_Controller.ButtonMask.Trigger))
                    {
                        return (_isRightController) ? 1 : -1;
                    }
                }
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                if (_isRightController && rightTriggerUpThisFrame)
                {
                    return 1;
                }
                else if (!_isRightController && leftTriggerUpThisFrame)
                {
                    return -1;
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.GetUp(OVRInput.Button.SecondaryIndexTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.GetUp(OVRInput.Button.PrimaryIndexTrigger);

                if (rightButtonpressed)
                {
                    return 1;
                }
                else if (leftButtonpressed)
                {
                    return -1;
                }
                
                // A Start release on Oculus returns 1 even on the left hand, so it acts as a right
                // trigger release for callers that check the sign.
                if (OVRInput.GetUp(OVRInput.Button.Start))
                {
                    return 1;
                }
            }
            return 0;
        }

        private int getGrip()
        {
            if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.Get(OVRInput.Button.SecondaryHandTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.Get(OVRInput.Button.PrimaryHandTrigger);

                if (rightButtonpressed)
                {
                    return 1;
                }
                else if (leftButtonpressed)
                {
                    return -1;
                }
            }
            return 0;
        }

        /// <summary>
        /// Trigger currently held, with the same sign convention as getTriggerUp. Dragging and the
        /// ANDROID_VR release tracking rely on it.
        /// </summary>
        public int getTrigger()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return 0;
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                SteamVR_Controller.Device device = SteamVR_Controller.Input((int)getTrackedObject().index);
                if (device != null)
                {
                    if (device.GetPress(SteamVR_Controller.ButtonMask.Trigger))
                    {
                        return (_isRightController) ? 1 : -1;
                    }
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                bool rightButtonpressed = _isRightController && OVRInput.Get(OVRInput.Button.SecondaryIndexTrigger);
                bool leftButtonpressed = !_isRightController && OVRInput.Get(OVRInput.Button.PrimaryIndexTrigger);

                if (rightButtonpressed)
                {
                    return 1;
                }
                else if (leftButtonpressed)
                {
                    return -1;
                }

                if (OVRInput.Get(OVRInput.Button.Start))
                {
                    return 1;
                }
            }
            return 0;
        }

        /// <summary>
        /// May return null on clients other than SteamVR, Oculus or WMR. The calibration steps then
        /// fall back to this controller's position.
        /// </summary>
        private GameObject getOtherDeviceGameObject()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                return OtherController.getTrackedObject().gameObject;
            }
            else if (ClientChooser.isOculusClient(true) || ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return OtherController.gameObject;
            }

            return null;
        }

        public GameObject getThisDeviceGameObject()
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                return getTrackedObject().gameObject;
            }
            else if (ClientChooser.isOculusClient(true) || ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                return this.gameObject;
            }
            return null;
        }

        /// <summary>
        /// Builds a ray only on the left controller. It returns false with a dummy ray at the
        /// origin when this hand is right, the device is missing or the client is WMR. Avatar hands
        /// point along their negative right axis instead of forward.
        /// </summary>
        private bool getLeftHandRay(out Ray ray)
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                //vive and steamvr
                if (!_isRightController)
                {
                    SteamVR_TrackedObject trObj = getTrackedObject();
                    SteamVR_Controller.Device device = SteamVR_Controller.Input((int)trObj.index);
                    if (device != null)
                    {
                        ray = new Ray(trObj.transform.position, trObj.transform.forward);
                        return true;
                    }
                }
            }
            else if (ClientChooser.isOculusClient(true) && !_isRightController)
            {
                //oculus
                GameObject go = getThisDeviceGameObject();
                if (go != null)
                {
                    // Avatar hand models are oriented differently, so the side axis (right for
                    // right hands, negated for left) is used as the pointing direction.
                    if (isAvatarHand)
                    {
                        ray = new Ray(go.transform.position, _isRightController ? go.transform.right : -go.transform.right);
                    }
                    else
                    {
                        ray = new Ray(go.transform.position, go.transform.forward);
                    }
                    return true;
                }
            }

            ray = new Ray(Vector3.zero, Vector3.forward);
            return false;
        }

        private bool getRightHandRay(out Ray ray)
        {
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
            }
            else if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                //vive and steamvr
                if (_isRightController)
                {
                    SteamVR_TrackedObject trObj = getTrackedObject();
                    SteamVR_Controller.Device device = SteamVR_Controller.Input((int)trObj.index);
                    if (device != null)
                    {
                        ray = new Ray(trObj.transform.position, trObj.transform.forward);
                        return true;
                    }
                }
            }
            else if (ClientChooser.isOculusClient(true) && _isRightController)
            {
                //oculus
                GameObject go = getThisDeviceGameObject();
                if (go != null)
                {
                    if (isAvatarHand)
                    {
                        ray = new Ray(go.transform.position, _isRightController ? go.transform.right : -go.transform.right);
                    }
                    else
                    {
                        ray = new Ray(go.transform.position, go.transform.forward);
                    }
                    return true;
                }
            }

            ray = new Ray(Vector3.zero, Vector3.forward);
            return false;
        }

        /// <summary>
        /// Turns all child renderers on or off. The early return skips the renderer walk when the
        /// visibility already matches, since controllerHealthCheckup calls this every five seconds.
        /// </summary>
        private void setVisibility(bool visible)
        {
            if (visible == isVisible)
            {
                return;//prevent recurring problem
            }
            
            Renderer[] rs = gameObject.GetComponentsInChildren<Renderer>();
            foreach (Renderer r in rs)
            {
                r.enabled = visible;
            }

            isVisible = visible;
        }

        /// <summary>
        /// Sets dominance and, for a non-dominant hand with a menu anchor and prefab, spawns the
        /// touchable menu once, inactive. Update later shows it depending on UI state.
        /// </summary>
        public void SetDominant(bool dominant)
        {
            _isDominantHand = dominant;
            if (!_isDominantHand && MenuAnchorPoint != null  && TouchableMenuPrefab != null && menuInstance == null)
            {
                GameObject menuObject = Instantiate(TouchableMenuPrefab);
                menuInstance = menuObject.GetComponent<TouchableMenu>();
                menuObject.SetActive(false);
            }
        }

        private void OnApplicationPause(bool pauseStatus)
        {
            Debug.Log("HandControllerInput : isPaused = " + pauseStatus.ToString());
            Debug.Log("Controller Status : " + (_isRightController ? "Right" : "Left") + " Controller is " + (controllerVisibility ? "Visible" : "Invisible"));
        }

        /// <summary>
        /// Per-frame order matters. The health check may stop the frame. The dominant hand first
        /// finds the closest curved canvas hit, then indicators are hidden, the wrist menu
        /// visibility is synced, the ray is built, the mode handler runs, and the pointer is shown
        /// for the menu. A teleport may end the frame early. Otherwise menu, reticle, touch-menu
        /// and calibration-marker updates follow.
        /// </summary>
        private void Update()
        {
            // A false result (on RIFT_OPTITRACK, when connected and parented to the rift avatar)
            // skips all input handling for this frame.
            if (!controllerHealthCheckup())
            {
                return;
            }

            // Curved canvases are candidates only when the HMD UI is not in Running or a popup is
            // open, plus the other hand's menu while Running. For each canvas, a ray is cast from
            // 0.1 behind the pointer along the canvas normal, and the nearest matching hit is kept
            // in the shared static fields.
            if (_isDominantHand && PointerPosition != null)
            {
                dominantPointerPosition = PointerPosition.position;
                float closestCurves = Mathf.Infinity;
                dominantCurvedUIIntersected = null;
                bool updated = false;

                List<CurvedUISettings> curves = new List<CurvedUISettings>();
            
                // HMDUIManager.Instance is dereferenced without a null check whenever the UI state
                // is Running, so the dominant hand needs it to exist.
                if (ApplicationUIState.getState() != UIState.Running || HMDUIManager.Instance.popupIsVisible())
                {
                    CurvedUISettings[] curveArray0 = HMDUIManager.Instance.GetComponentsInChildren<CurvedUISettings>();
                    curves.AddRange(curveArray0);
                }
                
                //hack:  this if statement might need to change if we want to allow canvases to block it
                if (ApplicationUIState.getState() == UIState.Running &&
                    OtherController != null && OtherController.menuInstance)
                {
                    CurvedUISettings[] curveArray1 = OtherController.menuInstance.GetComponentsInChildren<CurvedUISettings>();
                    curves.AddRange(curveArray1);
                }
                
                // Canvases whose SetCurvedUISettingsForCanvas lists the current UI state are
                // skipped, so they never catch the dominant pointer in that state.
                foreach (CurvedUISettings curve in curves)
                {
                    //unfortunately, there are two scripts that override natural states.  It should only be one of them
                    SetCurvedUISettingsForCanvas orig = curve.GetComponent<SetCurvedUISettingsForCanvas>();
                    if (orig != null && Array.IndexOf(orig.IgnoreRaycastInTheseStates, ApplicationUIState.getState()) > -1)
                    {
                        continue;
                    }
                    Vector2 pt;
                    curve.ConvertToFlatCanvasSpace(dominantPointerPosition, out pt);
                    Vector3 curveNormal = curve.CanvasToCurvedCanvasNormal(pt);

                    // Starting 0.1 behind the pointer means a pointer already slightly through the
                    // canvas still registers a hit within the 5-unit cast.
                    Vector3 curveRayOrigin = dominantPointerPosition + (-curveNormal) * 0.1f;
                    Ray pointerRay = new Ray(curveRayOrigin, curveNormal);

                    RaycastHit hit;
                    bool hitDetected = Physics.Raycast(pointerRay, out hit, 5f, uiLayerMask);

                    if (hitDetected)
                    {
                        CurvedUISettings intersected = hit.collider.gameObject.GetComponent<CurvedUISettings>();

                        // Only a hit on the same canvas counts. The first such hit is always
                        // taken, and later ones replace it only if nearer.
                        if (intersected != null && intersected == curve)
                        {
                            if (!updated)
                            {
                                closestDominantPointerPosition = hit.point;
                                dominantCurvedUIIntersected = intersected;
                                closestCurves = hit.distance;
                                updated = true;
                            }
                            else
                            {
                                if (hit.distance < closestCurves)
                                {
                                    closestDominantPointerPosition = hit.point;
                                    dominantCurvedUIIntersected = intersected;
                                    closestCurves = hit.distance;
                                }
                            }
                        }
                    }
                }
            }

            // All indicators start hidden each frame, and the handlers below re-show only what
            // applies now.
            resetIndicatorsUI();
            if (menuInstance != null && HMDUIManager.Instance != null)
            {
                if (!HMDUIManager.Instance.areWristMenuObjectsVisible(ApplicationUIState.getState()))
                {
                    if (menuInstance.gameObject.activeSelf) {
                        SetVRMenuVisible(false);
                    }
                }
                else if (!menuInstance.gameObject.activeSelf)
                {
                    SetVRMenuVisible(true);
                }
            }

            // Only the ray getter matching this hand's side can return true, so rayRetrieved is
            // false whenever the device or tracked object is not ready.
            Ray handRay;
            bool rayRetrieved = false;
            if (_isRightController)
            {
                rayRetrieved = getRightHandRay(out handRay);
            }
            else
            {
                rayRetrieved = getLeftHandRay(out handRay);
            }

            // Dispatch on the mode shared by both hands. Calibrating does nothing here because
            // calibration advances through stepCalibrationButtonClicked and the flags in
            // handleNormalMode.
            switch (interactionMode)
            {
                case InteractionMode.Calibrating:
                    {
                        //nothing to do
                    }
                    break;
                case InteractionMode.NormalMode:
                case InteractionMode.MeasuringTool:
                    {
                        // The measuring tool gets the frame only when normal interaction did not
                        // consume it.
                        if (handleNormalMode(rayRetrieved, handRay))
                        {
                            break;
                        }

                        if (interactionMode == InteractionMode.MeasuringTool && _isDominantHand)
                        {
                            MeasuringToolManager.Instance.handleMeasuringTool(rayRetrieved, handRay, getTriggerUp() != 0, this);
                        }
                    }
                    break;
                case InteractionMode.ChangingFinishes:
                    {
                        if (OtherController != null && !_isDominantHand && OtherController.PointerPosition != null && menuInstance != null)
                        {
                            menuInstance.HandleFinishPaletteMode(OtherController.PointerPosition.position);
                        }
                        if (_isDominantHand)
                        {
                            handleFinishInteraction(handRay, rayRetrieved);
                        }
                    }
                    break;
                case InteractionMode.ManufacturingInfo:
                    {
                        if (_isDominantHand)
                        {
                            int triggerStatus = getTriggerUp();
                            if (triggerStatus != 0)
                            {
                                handleManufacturingInfoMode(rayRetrieved, handRay, triggerStatus);
                            }
                        }
                    }
                    break;
                case InteractionMode.Dragging:
                    {
                        interactivityManager.handleDraggingMode(rayRetrieved, handRay);
                    }
                    break;
            }

            // While the dominant hand hovers over the other hand's menu, the pointer stick is
            // shown even if no interactive object was hit.
            if (_isDominantHand && OtherController != null && OtherController.menuInstance != null && PointerPosition != null &&
                OtherController.menuInstance.ShouldShowPointer(PointerPosition.position))
            {
                interactivityManager.showPointer(handRay, rayRetrieved);
            }

            // A teleport starting this frame skips menu, reticle and touch-menu updates until the
            // next frame.
            if (checkForTransitioning(rayRetrieved, handRay))
            {
                return;
            }

            handleMenuClicked();

            // The reticle is placed only while the HMD UI is up (not Running) and never on
            // RIFT_OPTITRACK.
            if (rayRetrieved && ApplicationUIState.getState() != UIState.Running && ClientChooser.GetClientType() != ClientChooser.ClientType.RIFT_OPTITRACK)
            {
                setHandReticlePosition(handRay);
            }

            TouchableMenuUpdate();
            calibrationMarkerMaterialUpdate();
        }

        /// <summary>
        /// Advances calibration from outside input, always through the right controller's instance.
        /// Each step is accepted only after its one-second delay, so the press that began a step
        /// cannot also complete it. Calls before a step is active do nothing.
        /// </summary>
        internal static void stepCalibrationButtonClicked()
        {
            if (calibratingOrigin && Time.time > calibrating1stPointTime)
            {
                UserInteractionManager.Instance.GetRightController().GetComponent < HandControllerInput>().calibrate1stPointFinished();
                return;
            }

            if (calibrating2ndPoint && Time.time > calibrating2ndPointTime)
            {
                UserInteractionManager.Instance.GetRightController().GetComponent<HandControllerInput>().calibrate2ndPointFinished();
                return;
            }
        }

        /// <summary>
        /// Finish painting with the dominant hand. The ray starts 0.03 ahead, skips Chaperone and
        /// Ignore Raycast, and reaches 10 units. A hit surface is highlighted only if its tile type
        /// bit is set in the finish's mask, and a trigger release then applies the finish through
        /// triggerHoveredObject. Otherwise the highlight clone is removed.
        /// </summary>
        private void handleFinishInteraction(Ray handRay, bool hasRay)
        {
            bool found = false;

            UserInteractionManager.FinishSwatchInfo finish = OtherController != null && OtherController.menuInstance != null ? OtherController.menuInstance.GetSelectedFinish() : null;
            if (hasRay && finish != null)
            {
                // While the pointer is inside the palette, the scene is not painted or
                // highlighted.
                if (!OtherController.menuInstance.isPointerInPalette())
                {
                    RaycastHit hit;
                    Ray hitRay = new Ray
                    {
                        origin = handRay.origin,
                        direction = handRay.direction
                    };
                    hitRay.origin += hitRay.direction * 0.03f;

                    int mask = 1 << chaperoneLayer;
                    mask = ~mask;
                    mask &= ~(1 << 2);

                    if (Physics.Raycast(hitRay, out hit, 10f, mask))
                    {
                        MeshComponent mc = hit.collider.gameObject.GetComponent<MeshComponent>();
                        int tileTypeIndex = -1;
                        if (mc != null && mc.meshParams != null && mc.meshParams.ContainsKey(MeshConstants.FINISH_TILE_TYPE))
                        {
                            tileTypeIndex = (int)mc.meshParams[MeshConstants.FINISH_TILE_TYPE];
                        }

                        // Bit test on the tile type: index 3 checks bit 8, so a mask of 0b1010
                        // accepts indices 1 and 3 and rejects 0 and 2.
                        if (mc != null && mc.meshParams != null && tileTypeIndex != -1 && (finish.tileTypeMask & (1 << tileTypeIndex)) != 0)
                        {
                            EntityManager.Instance.highlightGameObject(hit.collider.gameObject, _isRightController);
                            found = true;

                            interactivityManager.setIntersectionPoint(hit);
                            interactivityManager.showPointer(handRay, hasRay);

                            if (getTriggerUp() != 0)
                            {
                                interactivityManager.triggerHoveredObject(finish.interactiveObject);
                            }
                        }
                    }
                }
            }

            if (!found)
            {
                EntityManager.Instance.DestroyCurrentHighlightClone(_isRightController);
            }
        }

        /// <summary>
        /// After all Updates, the wrist menu is snapped to its anchor with its forward axis facing
        /// the main camera, so it follows hand motion made earlier in the frame.
        /// </summary>
        private void LateUpdate()
        {
            if (menuInstance != null)
            {
                menuInstance.transform.position = MenuAnchorPoint.position;
                menuInstance.transform.rotation = Quaternion.LookRotation((ClientChooser.getMainCamera().transform.position - MenuAnchorPoint.position).normalized);
            }
        }

        public void SetVisible(bool visible)
        {
            if (visible)
            {
                Show();
            }
            else
            {
                Hide();
            }
        }

        /// <summary>
        /// Destroys the menu, disables this component, deactivates children and self, and tells
        /// UserInteractionManager to hide this side's hand. Show rebuilds the menu.
        /// </summary>
        public void Hide()
        {
            if (menuInstance != null)
            {
                Destroy(menuInstance.gameObject);
                menuInstance = null;
            }

            enabled = false;

            foreach (Transform tr in this.transform)
            {
                tr.gameObject.SetActive(false);
            }
            this.gameObject.SetActive(false);

            if (_isRightController)
            {
                UserInteractionManager.Instance.HideRightHand();
            }
            else
            {
                UserInteractionManager.Instance.HideLeftHand();
            }
        }

        /// <summary>
        /// Reverses Hide. The menu is recreated only for a non-dominant hand that has none, and it
        /// starts inactive until Update makes it visible.
        /// </summary>
        public void Show()
        {
            if (!_isDominantHand && MenuAnchorPoint != null && TouchableMenuPrefab != null && menuInstance == null)
            {
                GameObject menuObject = Instantiate(TouchableMenuPrefab);
                menuInstance = menuObject.GetComponent<TouchableMenu>();
                menuObject.SetActive(false);
            }

            enabled = true;
            foreach (Transform tr in this.transform)
            {
                tr.gameObject.SetActive(true);
            }
            this.gameObject.SetActive(true);

            if (_isRightController)
            {
                UserInteractionManager.Instance.rightHand.SetActive(true);
            }
            else
            {
                UserInteractionManager.Instance.leftHand.SetActive(true);
            }
        }

        public void SetVRMenuVisible(bool visible)
        {
            if (menuInstance != null)
            {
                menuInstance.gameObject.SetActive(visible);
            }
        }

        /// <summary>
        /// Writes the shared mode, so it changes both hands. Only this hand's pose is reset, and
        /// only when dominant.
        /// </summary>
        public void SetMode(InteractionMode newMode)
        {
            interactionMode = newMode;

            //Reset the hand's pose
            if (HandAnimator != null && _isDominantHand)
            {
                GoToHandAnimationState(HandAnimationState.Neutral);
            }
        }

        /// <summary>
        /// Hand pose implied by the UI. Outside Running or with a popup open the hand points at the
        /// UI. While Running, tool modes point, Dragging grabs, and other modes stay neutral.
        /// </summary>
        internal static HandAnimationState GetHandPositionForCurrentState()
        {
            if (ApplicationUIState.getState() == UIState.Running && !HMDUIManager.Instance.popupIsVisible())
            {
                switch (interactionMode)
                {
                    case InteractionMode.MeasuringTool:
                    case InteractionMode.ChangingFinishes:
                    case InteractionMode.ManufacturingInfo:
                        return HandAnimationState.Pointing;
                    case InteractionMode.Dragging:
                        return HandAnimationState.Grabbing;
                }
                return HandAnimationState.Neutral;
            }
            return HandAnimationState.Pointing;
        }

        /// <summary>
        /// Resets the other two triggers before setting the new one, so a queued trigger cannot
        /// play after the change. Repeated calls with the current state do nothing.
        /// </summary>
        public void GoToHandAnimationState(HandAnimationState newState)
        {
            if (HandAnimator != null && newState != currentState)
            {
                if (newState == HandAnimationState.Neutral)
                {
                    HandAnimator.ResetTrigger(POINT_HASH);
                    HandAnimator.ResetTrigger(GRAB_HASH);
                    HandAnimator.SetTrigger(NEUTRAL_HASH);                    
                }
                else if (newState == HandAnimationState.Pointing)
                {
                    HandAnimator.ResetTrigger(NEUTRAL_HASH);
                    HandAnimator.ResetTrigger(GRAB_HASH);
                    HandAnimator.SetTrigger(POINT_HASH);
                }
                else if (newState == HandAnimationState.Grabbing)
                {
                    HandAnimator.ResetTrigger(POINT_HASH);
                    HandAnimator.ResetTrigger(NEUTRAL_HASH);
                    HandAnimator.SetTrigger(GRAB_HASH);
                }
            }

            // Stored even without an Animator, so later comparisons still track the requested
            // pose.
            currentState = newState;
        }

        /// <summary>
        /// Menu button release. Outside Running or with performance options open, it recentres the
        /// billboard menu. In NormalMode on an HMD, it opens the wrist menu if no mode is active,
        /// preferring this hand's menu and then the other hand's.
        /// </summary>
        private void handleMenuClicked()
        {
            if (getMenuUp())
            {
                if (ApplicationUIState.getState() != UIState.Running || HMDUIManager.Instance.PerformanceOptionsUI.gameObject.activeSelf)
                {
                    HMDUIManager.Instance.GetComponent<BillboardMenu>().resetMenuLocationImmediate();
                    return;
                }
               
                if (interactionMode == InteractionMode.NormalMode && ClientChooser.isHMD(false))
                {
                    TouchableMenu.ModeType modeType = TouchableMenu.ModeType.None;
                    TouchableMenu tm = null;
                    if (menuInstance != null)
                    {
                        modeType = menuInstance.getCurrentMode();
                        tm = menuInstance;
                    }
                    else if (OtherController.menuInstance != null)
                    {
                        modeType = OtherController.menuInstance.getCurrentMode();
                        tm = OtherController.menuInstance;
                    }

                    if (modeType == TouchableMenu.ModeType.None && tm != null)
                    {
                        tm.EnterMode(TouchableMenu.ModeType.Menu);
                    }
                }
            }
        }

        /// <summary>
        /// Return true if should return from Update
        /// </summary>
        /// <param name="hasRay"></param>
        /// <param name="handRay"></param>
        private bool handleNormalMode(bool hasRay, Ray handRay)
        {
            // After the interaction manager, it handles stage-change grip presses while Running,
            // then a pending calibration start. Grip presses are ignored until two seconds after
            // the last calibration finished, so the release that ends calibration does not also
            // change the stage.
            bool highlightShown = false;
            if (interactivityManager.handleIntersectingInteractiveObjects(hasRay, handRay, ref highlightShown))
            {
                return true;
            }

            if (HMDUIManager.Instance != null && ApplicationUIState.getState() == UIState.Running)
            {
                int goToStageButtonUp = 0;
                if (Time.time > calibratingFinishTime)
                {
                    goToStageButtonUp = getGoToStageButtonUp();
                }

                if (goToStageButtonUp != 0)
                {
                    EntityManager.Instance.goToNextStage(goToStageButtonUp, Settings.isHost);

                    return true;
                }
            }

            // The flag is static and set elsewhere. The first hand to run this clears it, so only
            // one hand starts calibration.
            if (startControllerCalibrationProcess)
            {
                startCalibrationProcess();

                return true;
            }
            return false;
        }

        /// <summary>
        /// Finds the entity under the ray through the hit object's parent EntityComponent, skipping
        /// entities whose Class contains the literal marker, and asks the server for manufacturing
        /// info about it. Update calls this only after a nonzero trigger release.
        /// </summary>
        private void handleManufacturingInfoMode(bool hasRay, Ray handRay, int triggerStatus)
        {
            EntityComponent ec = null;
            if (hasRay)
            {
                GameObject go = UserInteractionManager.findIntersectingGameObject(handRay, 100.0f, 0f);
                if (go != null)
                {
                    Debug.Log("Hit object is " + go.name);
                    if (go.transform.parent != null)
                    {
                        ec = go.transform.parent.GetComponent<EntityComponent>();
                        if (ec != null)
                        {
                            if (ec.Class != null && ec.Class.Contains("KingMakerCustom"))
                            {
                                ec = null;
                            }
                        }
                    }
                }
            }

            if (ec != null && ec.Id != 0)
            {
                Debug.Log("Pointing at entity " + ec.Id);

                if (triggerStatus != 0)
                {
                    RequestManufacturingInfoCommandInvoker mi = (RequestManufacturingInfoCommandInvoker)ConnectionManager.Instance.getCommand(typeof(RequestManufacturingInfoCommandInvoker));
                    if (mi != null)
                    {
                        mi.requestInfo(ec.Id);
                    }
                    return;
                }
            }
        }

        /// <summary>
        /// Shows and places the UI reticle for the current client. On Oculus, this also clicks UI:
        /// the hand ray is projected onto the HMD UI rectangle, converted to a screen point, and
        /// passed to the EventSystem. On this hand's trigger release, every clickable result
        /// receives the click.
        /// </summary>
        private void setHandReticlePosition(Ray handRay)
        {
            if (m_reticle == null)
            {
                return;
            }

            reticalObj.SetActive(true);
            m_reticle.SetPosition();

            if (ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
            {
                // The SteamVR result is used only when it holds a GameObject, is valid and has a
                // finite x position. Its normal is replaced with the direction toward the camera,
                // so the reticle faces the viewer.
                RaycastResult validReticlePos = (_isRightController) ? rightReticlePos : leftReticlePos;

                if (validReticlePos.gameObject != null &&
                    validReticlePos.isValid &&
                    !float.IsNaN(validReticlePos.worldPosition.x) &&
                    !float.IsInfinity(validReticlePos.worldPosition.x))
                {
                    validReticlePos.worldNormal = ClientChooser.getMainCamera().transform.position - validReticlePos.worldPosition;
                    validReticlePos.worldNormal.Normalize();
                    gameObject.GetComponent<Reticle>().SetPosition(validReticlePos);
                }
            }
            else if (ClientChooser.isOculusClient(true))
            {
                // This uses the controller's own transform rather than handRay, so avatar hands
                // still aim with their forward axis here.
                Ray ray = new Ray(transform.position, transform.forward);
                Vector3 pt;
                InputUtilities.RayIntersectsRectTransform(HMDUIManager.Instance.GetComponent<RectTransform>(), ray, out pt);
                Vector2 screenSpace = ClientChooser.getMainCamera().GetComponent<Camera>().WorldToScreenPoint(pt);
                PointerEventData ped = new PointerEventData(EventSystem.current)
                {
                    position = screenSpace
                };

                List<RaycastResult> results = new List<RaycastResult>();
                EventSystem.current.RaycastAll(ped, results);

                if (results.Count > 0)
                {
                    m_reticle.SetPosition(results[0]);

                    int triggerStatus = getTriggerUp();
                    // A release must come from this hand's own side. A left-hand Start release
                    // (reported as 1) therefore does not click through the left reticle.
                    if ((_isRightController && triggerStatus == 1) ||
                        (!_isRightController && triggerStatus == -1))
                    {
                        for (int i = 0; i < results.Count; i++)
                        {
                            IPointerClickHandler clickHandler = results[i].gameObject.GetComponent<IPointerClickHandler>();
                            if (clickHandler != null)
                            {
                                clickHandler.OnPointerClick(ped);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Enters step one of floor calibration. It updates the instruction text when a named
        /// marker is being calibrated, hides old markers, sets the shared mode to Calibrating, and
        /// opens the first step after a one-second delay.
        /// </summary>
        private void startCalibrationProcess()
        {
            startControllerCalibrationProcess = false;
            Debug.Log("startCalibrationProcess called for: " + gameObject.name);

            GameObject go = HMDUIManager.Instance.GetCalibrationTextObject();
            if (HMDUIManager.Instance.currentlyCalibratingMarker != null)
            {
                string namedMarker = HMDUIManager.Instance.currentlyCalibratingMarker;
                go.GetComponent<Text>().text = "Calibrating \"" + namedMarker + "\"..." + "\n(1) Place the other controller on the floor to establish the center point.\nThen pull your trigger.";
            }

            //hide existing icons
            Calibration.Instance.resetCameraObjects();
            if (originObject != null)
            {
                originObject.SetActive(false);
            }
            if (secondObject != null)
            {
                secondObject.SetActive(false);
            }

            calibrating1stPointTime = Time.time + 1.0f;
            calibratingOrigin = true;
            intersectsFloor = false;
            interactionMode = InteractionMode.Calibrating;

            HMDUIManager.Instance.updateDeleteAnchorsButtons();
        }

        /// <summary>
        /// Step one: the lower of the two controllers (the one on the floor) gives the origin
        /// point. The circle marker is placed there, at floor height, in the calibration object's
        /// parent space, and the second step opens after one second.
        /// </summary>
        private void calibrate1stPointFinished()
        {
            GameObject go = HMDUIManager.Instance.GetCalibrationTextObject();
            if (HMDUIManager.Instance.currentlyCalibratingMarker != null)
            {
                string namedMarker = HMDUIManager.Instance.currentlyCalibratingMarker;
                go.GetComponent<Text>().text = "Calibrating \"" + namedMarker + "\"..." + "\n(2) Move the controller on the floor to a 2nd point to establish the orientation.\nThen pull your trigger.";
            }
            else
            {
                HMDUIManager.Instance.SimpleCalibrationUI.Show(SimpleCalibrationUI.SimpleCalibrationStep.Step2);
            }

            GameObject otherGO = getOtherDeviceGameObject();
            GameObject thisGO = getThisDeviceGameObject();

            if (originObject == null)
            {
                originObject = Instantiate(Calibration.Instance.clickCircleMarkerPrefab);
            }

            originObject.SetActive(true);

            if (secondObject == null)
            {
                secondObject = Instantiate(Calibration.Instance.clickArrowMarkerPrefab);
            }
            secondObject.SetActive(true);
            secondObject.transform.localPosition = new Vector3(0, 10, 0);

            SoundManager.Instance.playClip(originObject.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply2);

            // Example: other controller at y 0.02 and this one at y 1.1, so the other controller's
            // position becomes the origin. If the other device is unavailable, both candidates are
            // this controller.
            Vector3 posOne = otherGO != null ? otherGO.transform.position : thisGO.transform.position;
            Vector3 posTwo = thisGO.transform.position;

            if (posOne.y < posTwo.y)
            {
                firstPosition = posOne;
            }
            else
            {
                firstPosition = posTwo;
            }

            if (CalibrationManager.Instance.useMarker)
            {
                GameObject camCalibrateToWSObjectAdvanced = EntityManager.Instance.getCamCalibrateToWSAdvancedObject();
                originObject.transform.SetParent(camCalibrateToWSObjectAdvanced.transform.parent, false);
            }
            else
            {
                GameObject camCalibrateToWSObject = EntityManager.Instance.getCamCalibrateToWSObject();
                originObject.transform.SetParent(camCalibrateToWSObject.transform.parent, false);
            }

            // The marker's height is forced to 0 so it lies flat, whatever the controller's exact
            // height was.
            Vector3 pos = ICEscapesManager.Instance.getIceScapesOriginObject().transform.InverseTransformPoint(firstPosition);
            originObject.transform.localPosition = new Vector3(pos.x, 0, pos.z);

            calibratingOrigin = false;
            calibrating2ndPoint = true;
            calibrating2ndPointTime = Time.time + 1.0f;
        }

        /// <summary>
        /// Step two: the lower controller gives a second floor point. The heading from the first
        /// point yields a yaw angle, and the camera rig is reparented under the calibration object,
        /// rotated by that angle and shifted so the first point becomes its origin. Rift and
        /// SteamVR persist the result, the UI returns to Running, markers are placed, and
        /// calibration exits.
        /// </summary>
        private void calibrate2ndPointFinished()
        {
            //this should hide the UI explaining the direction of the marker
            if (canvasObject != null)
            {
                canvasObject.SetActive(false);
            }

            Calibration.showHiddenGeometry();

            calibrating2ndPoint = false;

            GameObject otherGO = getOtherDeviceGameObject();
            GameObject thisGO = getThisDeviceGameObject();

            Vector3 posOne = otherGO != null ? otherGO.transform.position : thisGO.transform.position;
            Vector3 posTwo = thisGO.transform.position;

            Vector3 secondPosition;
            if (posOne.y < posTwo.y)
            {
                secondPosition = posOne;
            }
            else
            {
                secondPosition = posTwo;
            }

            SoundManager.Instance.playClip(secondObject.GetComponent<AudioSource>(), SoundManager.ClipChoice.Apply2);

            // Only the horizontal direction is used. The distance is kept for placing the arrow
            // marker.
            Vector3 diff = secondPosition - firstPosition;
            diff.y = 0.0f;
            float distance = diff.magnitude;
            diff.Normalize();

            // Signed yaw from forward: a heading of (0,0,1) gives 0°, (1,0,0) gives -90° and
            // (-1,0,0) gives +90°.
            float angle = Mathf.Acos(Vector3.Dot(diff, Vector3.forward)) * Mathf.Rad2Deg;
            if (Vector3.Dot(diff, Vector3.right) > 0.0f)
            {
                angle = -angle;
            }

            //rotate camCalibrateToWSObject;
            Transform t = null;

            // With a marker on HoloLens or WMR, the advanced camera path is used, and t stays
            // null, so the markers below end up at the root of the scene.
            if ((ClientChooser.GetClientType() == ClientChooser.ClientType.HOLOLENS || ClientChooser.GetClientType() == ClientChooser.ClientType.WMR) &&
                CalibrationManager.Instance.useMarker)
            {
                CalibrationManager.Instance.switchCameraToAdvanced();
            }
            else
            {
                GameObject camCalibrateToWSObject = EntityManager.Instance.getCamCalibrateToWSObject();
                // The first point is expressed in the parent's space before the reset, so the
                // translation below moves the rig by its negative x and z.
                Vector3 localFirstPosition = camCalibrateToWSObject.transform.parent.InverseTransformPoint(firstPosition);
                t = camCalibrateToWSObject.transform.parent;
                camCalibrateToWSObject.transform.localPosition = Vector3.zero;
                camCalibrateToWSObject.transform.localRotation = Quaternion.identity;

                ClientChooser.getCameraParentObjectForCalibration().transform.SetParent(camCalibrateToWSObject.transform, false);

                // Rotation is applied before translation, and Translate works in the rotated local
                // axes.
                camCalibrateToWSObject.transform.Rotate(new Vector3(0, angle, 0));
                camCalibrateToWSObject.transform.Translate(new Vector3(-localFirstPosition.x, 0, -localFirstPosition.z));

                if (ClientChooser.GetClientType() == ClientChooser.ClientType.OCULUS_RIFT || ClientChooser.GetClientType() == ClientChooser.ClientType.STEAMVR)
                {
                    // Only Rift and SteamVR clients persist the result. The angle is written in
                    // degrees in the current culture's number format and the offset as "x,z" in the
                    // invariant culture's.
                    PlayerPrefs.SetString(CALIBRATION_ROTATION_ANGLE, "" + angle);
                    PlayerPrefs.SetString(CALIBRATION_OFFSET, (-localFirstPosition.x).ToString(CultureInfo.InvariantCulture) + "," + (-localFirstPosition.z).ToString(CultureInfo.InvariantCulture));
                    PlayerPrefs.Save();
                }

                Calibration.Instance.setCalibrationState(Calibration.CalibrationState.CalibratingStagePose);
                
                ApplicationUIState.setUIState(UIState.Running);
            }

            // The markers are put under the calibration parent: the origin marker at its zero and
            // the arrow straight ahead at the measured distance.
            originObject.transform.SetParent(t, false);
            secondObject.transform.SetParent(t, false);
            originObject.transform.localPosition = Vector3.zero;
            secondObject.transform.localPosition = new Vector3(0, 0, distance);
            secondObject.transform.localRotation = Quaternion.identity;

            Calibration.hasEverCalibrated = true;

            // Start time of the two-second marker fade in calibrationMarkerMaterialUpdate. It also
            // blocks stage-change buttons in handleNormalMode until it passes.
            calibratingFinishTime = Time.time + 2.0f;

            exitCalibration();
        }

        /// <summary>
        /// Static, so it can be called without a controller. It ends calibration for both hands by
        /// clearing both step flags and the marker name and returning the shared mode to
        /// NormalMode.
        /// </summary>
        internal static void exitCalibration()
        {
            CalibrationManager.Instance.SetState(CalibrationManager.GestureCalibrationState.Done);

            calibratingOrigin = false;
            calibrating2ndPoint = false;
            HMDUIManager.Instance.currentlyCalibratingMarker = null;
            interactionMode = InteractionMode.NormalMode;
        }

        /// <summary>
        /// Keeps the instruction canvas one unit in front of the camera and manages the markers.
        /// They are opaque white while a calibration step is active, then their alpha fades from 1
        /// to 0 over two seconds after finishing, and then they are deactivated.
        /// </summary>
        private static void calibrationMarkerMaterialUpdate()
        {
            if (canvasObject != null && canvasObject.activeSelf)
            {
                canvasObject.transform.localRotation = ClientChooser.getMainCamera().transform.rotation;
                canvasObject.transform.localPosition = ClientChooser.getMainCamera().transform.position + ClientChooser.getMainCamera().transform.forward;
            }

            if (originObject != null && secondObject != null && originObject.activeSelf && secondObject.activeSelf)
            {
                Renderer r0 = originObject.GetComponent<Renderer>();
                Material mat0 = r0.material;
                Renderer r1 = secondObject.GetComponent<Renderer>();
                Material mat1 = r1.material;

                if (calibratingOrigin || calibrating2ndPoint)
                {
                    Color c = Color.white;
                    mat0.SetColor("_Color", c);
                    mat1.SetColor("_Color", c);
                    r0.material = mat0;
                    r1.material = mat1;
                }
                else
                {
                    // Example: 0.5 seconds after finishing, t = 0.25 and alpha = 0.75. At 2
                    // seconds, the markers are hidden.
                    float dt = Time.time - calibratingFinishTime;
                    const float animationTime = 2f;
                    if (dt < animationTime)
                    {
                        float t = dt / animationTime;
                        t = 1f - t;
                        Color c = Color.white;
                        c.a = t;
                        mat0.SetColor("_Color", c);
                        mat1.SetColor("_Color", c);
                        r0.material = mat0;
                        r1.material = mat1;
                    }
                    else
                    {
                        originObject.SetActive(false);
                        secondObject.SetActive(false);
                    }
                }
            }
        }

        /// <summary>
        /// Links the two hands while Running. The dominant hand switches between Pointing and
        /// Neutral by its distance to the other controller. The non-dominant hand passes the
        /// dominant pointer to its menu when that pointer is within 0.3. A missing other controller
        /// is logged once.
        /// </summary>
        private void TouchableMenuUpdate()
        {
            if (OtherController != null)
            {
                otherControllerNullMessage = false;

                if (_isDominantHand)
                {
                    if (PointerPosition != null && GetHandPositionForCurrentState() == HandAnimationState.Neutral)
                    {
                        Vector3 diff = PointerPosition.position - OtherController.transform.position;

                        // Only applied while the state-implied pose is Neutral, so tool modes and
                        // UI screens are not overridden.
                        if (diff.magnitude < ACTIVATE_CONTROLS_DISTANCE - ACTIVATE_CONTROLS_BUFFER_ZONE)
                        {
                            GoToHandAnimationState(HandAnimationState.Pointing);
                        }
                        else if (diff.magnitude > ACTIVATE_CONTROLS_DISTANCE + ACTIVATE_CONTROLS_BUFFER_ZONE)
                        {
                            GoToHandAnimationState(HandAnimationState.Neutral);
                        }
                    }
                }
                else if (OtherController.PointerPosition != null && HMDUIManager.Instance != null && ApplicationUIState.getState() == UIState.Running)
                {
                    // Only the non-dominant hand, during Running and when within the activation
                    // distance, passes the pointer to its menu.
                    if ((OtherController.PointerPosition.position - transform.position).magnitude < ACTIVATE_CONTROLS_DISTANCE &&
                             menuInstance != null) {
                        menuInstance.SetPointerPosition(OtherController.PointerPosition.position, OtherController);
                    }
                }
            }
            else if(!otherControllerNullMessage)
            {
                otherControllerNullMessage = true;
                Debug.Log(name + " is not NULL.  The Other controller is null!");
            }
        }

        public bool isCancelClicked()
        {
            return getCancelClicked();
        }

        public void triggerHapticFeedback()
        {
            Rumble();
        }

        public void setIntersectionHit(RaycastHit hit)
        {
            interactivityManager.setIntersectionPoint(hit);
        }

        /// <summary>
        /// The wrist menu leaves any submode whenever the UI returns to Running.
        /// </summary>
        public void uiStateChanged(UIState oldState, UIState newState)
        {
            if(newState == UIState.Running)
            {
                if(menuInstance != null)
                {
                    menuInstance.ExitCurrentMode();
                }
            }
        }
        
        /// <summary>
        /// Builds the helper objects once under a shared parent at the origin: the teleport effect,
        /// 100 small spheres for the arc, a red cross of two cylinders at ±45° for refused jumps,
        /// the pointer stick, a glowing arrow at double scale and the floating panel. Later calls
        /// skip whatever already exists.
        /// </summary>
        private void createIndicatorsUI()
        {
            if (UIHelperParent == null)
            {
                UIHelperParent = new GameObject();
                UIHelperParent.transform.position = Vector3.zero;
                UIHelperParent.transform.rotation = Quaternion.identity;
            }

            if (teleportFX == null)
            {
                teleportFX = Instantiate(UserInteractionManager.Instance.TeleportFXPrefab);
                teleportFX.transform.SetParent(UIHelperParent.transform, false);
            }

            if (arcMarker == null)
            {
                Material greenMaterial = new Material(Resources.Load("Materials/ice_glow", typeof(Material)) as Material);
                greenMaterial.SetColor("_Color", arcColor);
                // Every arc sphere shares one glow material tinted with arcColor, at 0.01 scale.
                arcMarker = new GameObject[100];
                for (int i = 0; i < arcMarker.Length; i++)
                {
                    arcMarker[i] = GameObject.CreatePrimitive(PrimitiveType.Sphere);
                    arcMarker[i].transform.SetParent(UIHelperParent.transform, false);
                    arcMarker[i].GetComponentInChildren<MeshRenderer>().material = greenMaterial;
                    arcMarker[i].transform.localScale = Vector3.one * 0.01f;
                }
            }

            if (cannotJump == null)
            {
                cannotJump = new GameObject();
                cannotJump.transform.SetParent(UIHelperParent.transform, false);
                GameObject primOne = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                primOne.transform.SetParent(cannotJump.transform, false);
                primOne.GetComponentInChildren<MeshRenderer>().material.SetColor("_Color", Color.red);
                primOne.transform.localScale = new Vector3(0.01f, 0.04f, 0.01f);
                primOne.transform.localRotation = Quaternion.Euler(0, 0, -45);

                GameObject primTwo = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                primTwo.transform.SetParent(cannotJump.transform, false);
                primTwo.GetComponentInChildren<MeshRenderer>().material.SetColor("_Color", Color.red);
                primTwo.transform.localScale = new Vector3(0.01f, 0.04f, 0.01f);
                primTwo.transform.localRotation = Quaternion.Euler(0, 0, 45);
            }

            interactivityManager.createIndicatorsUI();

            if (pointerArrowMarker == null)
            {
                pointerArrowMarker = Instantiate(Calibration.Instance.clickArrowMarkerPrefab);
                pointerArrowMarker.transform.localScale *= 2;
                MeshRenderer mr = pointerArrowMarker.GetComponent<MeshRenderer>();
                if (mr != null)
                {
                    Texture oldTexture = mr.material.mainTexture;
                    mr.material = new Material(Resources.Load("Materials/ice_glow", typeof(Material)) as Material);
                    Material otherMaterial = mr.material;
                    otherMaterial.SetTexture("_MainTex", oldTexture);
                    otherMaterial.SetColor("_EmissionColor", new Color(0f, 0.71f, 1f));
                }
            }

            if (floatingPanel == null)
            {
                floatingPanel = Instantiate(UserInteractionManager.Instance.FloatingPanelCanvasPrefab);
            }
        }
        /// <summary>
        /// Hides the per-frame indicators. The arc, teleport effect and cross stay visible when the
        /// previous frame's arc hit the floor. The flag is then cleared, so checkForTransitioning
        /// must set it again in this frame for them to stay.
        /// </summary>
        private void resetIndicatorsUI()
        {
            if (!intersectsFloor)
            {
                if (teleportFX != null)
                {
                    teleportFX.SetActive(false);
                }

                if (arcMarker != null)
                {
                    for (int i = 0; i < arcMarker.Length; i++)
                    {
                        arcMarker[i].SetActive(false);
                    }
                }

                if (cannotJump != null)
                {
                    cannotJump.SetActive(false);
                }
            }

            interactivityManager.resetIndicatorsUI();

            if (pointerArrowMarker != null)
            {
                pointerArrowMarker.SetActive(false);
            }
            if (reticalObj != null)
            {
                reticalObj.SetActive(false);
            }
            if (floatingPanel != null)
            {
                floatingPanel.SetActive(false);
            }

            intersectsFloor = false;
        }

        /// <summary>
        /// Runs first in each Update. It re-applies dominance if handedness changed. On WMR, it
        /// stops telemetry after five seconds out of view. Every five seconds, it shows or hides
        /// this hand by whether a joystick name contains its side. It also tracks thumbstick-up and
        /// ANDROID_VR button releases. It returns false only on RIFT_OPTITRACK for the connected
        /// rift avatar.
        /// </summary>
        private bool controllerHealthCheckup()
        {
            if (isDominantLeftHanded != Settings.isLeftHanded)
            {
                isDominantLeftHanded = Settings.isLeftHanded;
                SetDominant((_isRightController && Settings.isLeftHanded == false) ||
                            (!_isRightController && Settings.isLeftHanded == true));
            }

            // WMR only: viewport coordinates in [0,1) with positive depth mean the controller is
            // in front of the camera and on screen.
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR)
            {
                Vector3 viewportPoint = ClientChooser.getMainCamera().GetComponent<Camera>().WorldToViewportPoint(transform.position);
                if (viewportPoint.z > 0f && viewportPoint.x >= 0f && viewportPoint.y >= 0f && viewportPoint.x < 1f && viewportPoint.y < 1f)
                {
                    lastTimeInView = DateTime.Now.Ticks;
                }

                LocalTelemeteredObject telemeteredObject = GetComponent<LocalTelemeteredObject>();
                if (telemeteredObject != null)
                {
                    if (DateTime.Now.Ticks - lastTimeInView > TimeToDisappear * TimeSpan.TicksPerSecond)
                    {
                        telemeteredObject.ShouldTransmit = false;
                    }
                    else
                    {
                        telemeteredObject.ShouldTransmit = true;
                    }
                }
            }

            // Joystick names are checked at most every five seconds, since visibility is toggled
            // by whether a name containing "right" or "left" is present.
            if (Time.time > periodicCheckupTime)
            {
                string[] joystickNames = Input.GetJoystickNames();
                string side = _isRightController ? "right" : "left";
                bool found = false;
                foreach (string joystickName in joystickNames)
                {
                    if (joystickName.ToLower().Contains(side))
                    {
                        found = true;
                        if (!controllerVisibility)
                        {
                            Debug.Log("Making " + (_isRightController ? "Right" : "Left") + " Controller Visible");
                            controllerVisibility = true;
                        }
                        setVisibility(true);
                        break;
                    }
                }

                if (!found)
                {
                    if (controllerVisibility)
                    {
                        Debug.Log("Making " + (_isRightController ? "Right" : "Left") + " Controller Invisible.");
                        controllerVisibility = false;
                    }
                    setVisibility(false);
                }

                periodicCheckupTime = Time.time + 5f;
            }

            // Up is tracked as held until the stick returns to centre. Moving straight from up to
            // left clears neither flag, so no release is reported then.
            thumbstickUpReleasedThisFrame = false;
            ThumbstickDirectionPressed thumbstick = getThumbstickPressed();
            if (thumbstick == ThumbstickDirectionPressed.ThumbstickUp)
            {
                thumbstickUpPressed = true;
            }
            else if (thumbstick == ThumbstickDirectionPressed.ThumbstickNone && thumbstickUpPressed)
            {
                thumbstickUpPressed = false;
                thumbstickUpReleasedThisFrame = true;
            }

            // Release flags must be cleared every frame before recomputing, so each release is
            // seen for exactly one frame. Only this hand's side is updated on ANDROID_VR.
            leftTriggerUpThisFrame = false;
            rightTriggerUpThisFrame = false;
            rightGripUpThisFrame = false;
            leftGripUpThisFrame = false;
            button_B_UpThisFrame = false;
            start_UpThisFrame = false;

            if (ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
            {
                if (_isRightController)
                {
                    button_B_UpThisFrame = trackRelease(OVRInput.Get(OVRInput.RawButton.B), ref button_B_Press);
                }
                else
                {
                    start_UpThisFrame = trackRelease(OVRInput.Get(OVRInput.RawButton.Start), ref start_Press);
                }

                bool gripHeld = getGrip() != 0;
                if (_isRightController)
                {
                    rightGripUpThisFrame = trackRelease(gripHeld, ref rightGripPress);
                }
                else
                {
                    leftGripUpThisFrame = trackRelease(gripHeld, ref leftGripPress);
                }

                bool triggerHeld = getTrigger() != 0;
                if (_isRightController)
                {
                    rightTriggerUpThisFrame = trackRelease(triggerHeld, ref rightTriggerPress);
                }
                else
                {
                    leftTriggerUpThisFrame = trackRelease(triggerHeld, ref leftTriggerPress);
                }
            }

            // Only changes in the registry count are logged, not every frame.
            if (thresholdInteractivity != InteractiveObjectRegistry.interactiveObjects.Count)
            {
                thresholdInteractivity = InteractiveObjectRegistry.interactiveObjects.Count;
                Debug.Log("Number of interactive items: " + thresholdInteractivity);
            }

            // The rift avatar's controllers are driven elsewhere once connected, so this instance
            // skips its own input.
            if (ClientChooser.GetClientType() == ClientChooser.ClientType.RIFT_OPTITRACK &&
                ConnectionManager.Instance.State == ConnectionState.CONNECTED &&
                gameObject.transform.parent.gameObject == ClientChooser.instance.riftAvatar)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Tracks a held button and returns true on the frame it is released.
        /// </summary>
        private static bool trackRelease(bool held, ref bool wasHeld)
        {
            // Edge detector. A sequence of held values true, true, false, false returns false,
            // false, true, false: the first frame after holding reports the release, and wasHeld
            // is cleared so the release is not reported twice.
            if (held)
            {
                wasHeld = true;
                return false;
            }

            if (wasHeld)
            {
                wasHeld = false;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stage navigation for users allowed to change stages. Left and right rotate the stage 30°
        /// around the camera, and down pushes it back 1.5 units. Holding up casts a teleport arc,
        /// and releasing it over a valid floor point animates the stage there. Returns true only in
        /// the frame a teleport starts.
        /// </summary>
        private bool checkForTransitioning(bool hasRay, Ray handRay)
        {
            bool transitioning = false;

            if (hasRay &&
                (Settings.isHost || Settings.stageChangeControl == Settings.StageChangeControl.All || Settings.connectDirectlyToICE) &&
                HMDUIManager.Instance != null && ApplicationUIState.getState() == UIState.Running &&
                (Calibration.Instance.SimpleCalibrationMethodSelected || ClientChooser.isStandardVR() || ClientChooser.isMobileHMD()))
            {
                ThumbstickDirectionPressed pressed = getThumbstickPressed();

                // The stick must pass through centre between pushes. After a left turn, lastUsed
                // stays Left until a None reading resets it, so one push gives one rotation. While
                // up mode is active, no direction is handled.
                if (!thumbstickUpMode &&
                    (pressed == ThumbstickDirectionPressed.ThumbstickNone || lastUsedThumbstickPressed == ThumbstickDirectionPressed.ThumbstickNone))
                {
                    switch (pressed)
                    {
                        case ThumbstickDirectionPressed.ThumbstickLeft:
                            rotateStageAroundCamera(pressed, -30f);
                            break;
                        case ThumbstickDirectionPressed.ThumbstickRight:
                            rotateStageAroundCamera(pressed, 30f);
                            break;
                        case ThumbstickDirectionPressed.ThumbstickUp:
                            thumbstickUpMode = true;
                            break;
                        case ThumbstickDirectionPressed.ThumbstickNone:
                            lastUsedThumbstickPressed = pressed;
                            break;
                        case ThumbstickDirectionPressed.ThumbstickDown:
                            {
                                // Pushes the stage 1.5 units against the camera's horizontal
                                // forward and records the new pose as the last off-stage location
                                // and rotation.
                                SoundManager.Instance.playClip(GetComponent<AudioSource>(), SoundManager.ClipChoice.SwingAir);
                                lastUsedThumbstickPressed = pressed;
                                EntityManager.Instance.setStartingStage(0, -999L);
                                GameObject stage = EntityManager.Instance.getStageGameObject();
                                Vector3 cameraForward = ClientChooser.getMainCamera().transform.forward;
                                cameraForward.y = 0f;
                                cameraForward.Normalize();
                                stage.transform.position += -cameraForward * 1.5f;
                                EntityManager.Instance.lastOffStageLocation = stage.transform.position;
                                EntityManager.Instance.lastOffStageRotation = stage.transform.rotation;
                            }
                            break;
                    }
                }

                // Up mode lasts until the stick is centred again. The arc is still drawn in that
                // frame because the release flag is set.
                if (pressed == ThumbstickDirectionPressed.ThumbstickNone && thumbstickUpMode)
                {
                    thumbstickUpMode = false;
                }

                // Arc simulation. The hand height above the floor sets the launch speed: 1.0 unit
                // above gives 5.29 - 0.64 = 4.65, so higher hands throw shorter. The floor plane
                // is moved to the origin object's height for the intersection.
                if (thumbstickUpPressed || thumbstickUpMode || thumbstickUpReleasedThisFrame)
                {
                    Vector3 horizontal = handRay.direction;
                    horizontal.y = 0f;
                    float initialY = handRay.origin.y;
                    float initialVelocityY = handRay.direction.y;
                    float floorY = ICEscapesManager.Instance.getIceScapesOriginObject().transform.position.y;
                    float heightAboveFloor = initialY - floorY;
                    float initialVelocity = 5.29f - 0.64f * heightAboveFloor;

                    floorPlane.distance = -floorY;

                    Vector3 previousPoint = handRay.origin;
                    Vector3 segmentDirection = handRay.direction;
                    bool aboveFloor = true;
                    Vector3 floorHit = Vector3.zero;
                    bool hitFloor = false;

                    // Sphere positions are laid out until the path first drops below the floor.
                    // The segment from the last point above the floor is intersected with the
                    // plane to get the exact landing point. Spheres after the landing are hidden,
                    // stopping at the first one that was already hidden.
                    for (int i = 0; i < arcMarker.Length; i++)
                    {
                        if (!hitFloor)
                        {
                            Vector3 point = calculatePointAlongPath(handRay.origin, horizontal, initialVelocity, initialY, initialVelocityY, 4.9f, i);
                            if (aboveFloor && point.y <= floorY)
                            {
                                aboveFloor = false;
                                segmentDirection = point - previousPoint;
                                segmentDirection.Normalize();
                                float enter = 0f;
                                if (floorPlane.Raycast(new Ray(previousPoint, segmentDirection), out enter))
                                {
                                    floorHit = previousPoint + segmentDirection * enter;
                                    hitFloor = true;
                                }
                            }

                            if (!hitFloor)
                            {
                                arcMarker[i].transform.localPosition = point;
                                if (aboveFloor)
                                {
                                    previousPoint = point;
                                }
                                arcMarker[i].SetActive(true);
                            }
                            else
                            {
                                arcMarker[i].SetActive(false);
                            }
                        }
                        else
                        {
                            if (!arcMarker[i].activeSelf)
                            {
                                break;
                            }
                            arcMarker[i].transform.localPosition = Vector3.zero;
                            arcMarker[i].SetActive(false);
                        }
                    }

                    // Horizontal distance from the camera's floor projection to the landing point.
                    // A jump of 0.4 or less is refused, as is an arc that never reaches the floor.
                    float jumpDistance = 0f;
                    if (hitFloor)
                    {
                        Vector3 cameraOnFloor = ClientChooser.getMainCamera().transform.position;
                        cameraOnFloor.y = floorHit.y;
                        jumpDistance = (cameraOnFloor - floorHit).magnitude;
                    }

                    if (jumpDistance > 0.4f & hitFloor)
                    {
                        cannotJump.SetActive(false);
                        teleportFX.transform.position = floorHit;
                        teleportFX.SetActive(true);
                        intersectsFloor = true;
                    }
                    else
                    {
                        // A refused jump shows the red cross at the first arc point, facing the
                        // camera, and hides the arc spheres.
                        Vector3 startPoint = calculatePointAlongPath(handRay.origin, horizontal, initialVelocity, initialY, initialVelocityY, 4.9f, 0);
                        cannotJump.transform.localPosition = startPoint;
                        cannotJump.transform.up = Vector3.up;
                        GameObject mainCamera = ClientChooser.getMainCamera();
                        cannotJump.transform.LookAt(mainCamera.transform.position, mainCamera.transform.up);
                        cannotJump.SetActive(true);

                        for (int i = 0; i < arcMarker.Length; i++)
                        {
                            if (!arcMarker[i].activeSelf)
                            {
                                break;
                            }
                            arcMarker[i].transform.localPosition = Vector3.zero;
                            arcMarker[i].SetActive(false);
                        }
                    }

                    // The teleport fires only in the frame up is released and only if the arc
                    // reached a valid floor point in that same frame.
                    if (intersectsFloor && thumbstickUpReleasedThisFrame)
                    {
                        SoundManager.Instance.playClip(GetComponent<AudioSource>(), SoundManager.ClipChoice.SwingAir);
                        GameObject stage = EntityManager.Instance.getStageGameObject();
                        GameObject mainCamera = ClientChooser.getMainCamera();
                        Vector3 cameraOnFloor = mainCamera.transform.position;
                        cameraOnFloor.y = teleportFX.transform.position.y;
                        // The stage is shifted by the vector from the camera's floor point to the
                        // landing point. Example: camera over (0,0,0), landing at (2,0,0) and
                        // stage at (0,0,0) give a target of (2,0,0).
                        Vector3 targetPosition = teleportFX.transform.position - cameraOnFloor + stage.transform.position;
                        EntityManager.Instance.lastOffStageLocation = targetPosition;
                        StartCoroutine(animateStageTransform(stage, targetPosition));
                        transitioning = true;
                    }
                }
            }

            return transitioning;
        }

        /// <summary>
        /// Rotates the stage about a vertical axis through the camera at the stage's height, so the
        /// viewer stays at the same spot, then records the new pose as the last off-stage location
        /// and rotation.
        /// </summary>
        private void rotateStageAroundCamera(ThumbstickDirectionPressed pressed, float angle)
        {
            SoundManager.Instance.playClip(GetComponent<AudioSource>(), SoundManager.ClipChoice.SwingAir);
            lastUsedThumbstickPressed = pressed;
            EntityManager.Instance.setStartingStage(0, -999L);
            GameObject stage = EntityManager.Instance.getStageGameObject();
            Vector3 pivot = ClientChooser.getMainCamera().transform.position;
            pivot.y = stage.transform.position.y;
            stage.transform.RotateAround(pivot, Vector3.up, angle);
            EntityManager.Instance.lastOffStageLocation = stage.transform.position;
            EntityManager.Instance.lastOffStageRotation = stage.transform.rotation;
        }

        /// <summary>
        /// Point at sample i of the arc. Vertical motion is initialY + v·vy·t − g·t², and
        /// horizontal motion is origin + v·horz·t, where horz is the ray direction with its y
        /// removed.
        /// </summary>
        private Vector3 calculatePointAlongPath(Vector3 origin, Vector3 horz, float initialVelocity, float initialY, float initialVelocityY, float g, int i)
        {
            // Time runs from 0.04 (i = 0 with 100 markers) up to 2.0. Clamp01 holds the last two
            // samples, i = 98 and i = 99, both at t = 2.
            float t = Mathf.Clamp01((float)(i + 2) / arcMarker.Length) * 2f;
            float y = initialY + initialVelocity * initialVelocityY * t - g * t * t;
            Vector3 point = origin + initialVelocity * horz * t;
            return new Vector3(point.x, y, point.z);
        }

        /// <summary>
        /// Linear slide of the stage to finalPos over duration (0.125 s), then the final position
        /// is set exactly and setStartingStage is called. At 0.0625 s the stage is halfway.
        /// </summary>
        private IEnumerator animateStageTransform(GameObject stage, Vector3 finalPos)
        {
            // The guard is static, so a second teleport from either hand is dropped while one is
            // still animating.
            if (animatingStage)
            {
                yield break;
            }

            animatingStage = true;
            startStagePosition = stage.transform.position;
            animateStageStartTime = Time.time;

            float elapsed = Time.time - animateStageStartTime;
            while (elapsed < duration)
            {
                float t = elapsed / duration;
                stage.transform.position = (1f - t) * startStagePosition + t * finalPos;
                yield return null;
                elapsed = Time.time - animateStageStartTime;
            }

            stage.transform.position = finalPos;
            EntityManager.Instance.setStartingStage(0, -999L);
            animatingStage = false;
        }

        private bool isVisible;
        private GameObject teleportFX;
        private GameObject UIHelperParent;
        private GameObject reticalObj;
        private Reticle m_reticle;
        private bool isGrasped;
        private bool WMRTriggerUpThisFrame;
        private bool isPressed;
        private GameObject floatingPanel;//this will be what text is shown to users to let them know what they are looking at

        /// <summary>
        /// Shows the floating panel with the object's message. The panel is placed at the first
        /// visible or interactive hit along the ray, ignoring the Chaperone layer. Each call moves
        /// it 10% of the way toward a point 0.2 off the surface and 0.1 up, which smooths its
        /// motion, and turns it to face away from the camera toward the hit.
        /// </summary>
        private void showFloatingPanel(InteractiveObject interactiveObject, Ray handRay)
        {
            floatingPanel.SetActive(true);

            string newMessage = interactiveObject.getMessage();
            if (newMessage != null && !newMessage.Equals(lastMessage))
            {
                floatingPanel.GetComponentInChildren<Text>().text = newMessage;
                lastMessage = newMessage;
            }

            RaycastHit hit;
            Ray ray = new Ray();
            ray.origin = handRay.origin;
            ray.direction = handRay.direction;
            ray.origin = ray.origin + ray.direction * AVOID_COLLISION_WITH_CONTROLLER;

            bool found = false;
            // Uses the default unlimited-range raycast, stepping 0.003 past each ignored hit.
            while (Physics.Raycast(ray, out hit))
            {
                Renderer r = hit.collider.gameObject.GetComponent<Renderer>();
                InteractiveObjectBehavior iobHit = hit.collider.gameObject.GetComponent<InteractiveObjectBehavior>();

                if (hit.collider.gameObject.layer != chaperoneLayer &&
                    (iobHit != null || ((r != null) && r.enabled)))
                {
                    found = true;
                    break;
                }
                ray.origin = hit.point + ray.direction * 0.003f;//this is used instead of continue because continue interferes with the while statement
            }

            if (!found)
            {
                floatingPanel.SetActive(false);
                return;
            }

            Vector3 origin = floatingPanel.transform.position;
            Vector3 goal = hit.point + hit.normal * 0.2f + new Vector3(0, 0.1f, 0);
            floatingPanel.transform.position = Vector3.LerpUnclamped(origin, goal, 0.1f);

            Vector3 forVec = hit.point - ClientChooser.getMainCamera().transform.position;
            forVec.Normalize();
            floatingPanel.transform.forward = forVec;
        }

        private void OnTriggerEnter(Collider other)
        {
            determineIfCollidedWithInteractiveObject(other);
        }

        /// <summary>
        /// Records the first interactive object the hand sphere touches. While one is recorded,
        /// other contacts are ignored until OnTriggerExit clears it. The behaviour may be on the
        /// collider itself or on a parent.
        /// </summary>
        private void determineIfCollidedWithInteractiveObject(Collider other)
        {
            // Enter and Stay both call this, so after an exit the next Stay contact with another
            // object takes over.
            if (collidableController.currentColliderWithSphere != null)
            {
                return;
            }

            InteractiveObjectBehavior iob = other.GetComponent<InteractiveObjectBehavior>();
            if (iob == null)
            {
                iob = other.GetComponentInParent<InteractiveObjectBehavior>();
            }

            if (iob != null && iob.gameObject != null)
            {
                collidableController.currentColliderWithSphere = iob.gameObject;
            }
        }

        private void OnTriggerStay(Collider other)
        {
            determineIfCollidedWithInteractiveObject(other);
        }

        /// <summary>
        /// Clears the recorded contact only when leaving that same object, so leaving an
        /// overlapping neighbour does not drop the current one.
        /// </summary>
        private void OnTriggerExit(Collider other)
        {
            InteractiveObjectBehavior iob = other.GetComponent<InteractiveObjectBehavior>();
            if (iob == null)
            {
                iob = other.GetComponentInParent<InteractiveObjectBehavior>();
            }

            if (iob != null && iob.gameObject != null)
            {
                if (iob.gameObject == collidableController.currentColliderWithSphere)
                {
                    collidableController.currentColliderWithSphere = null;
                }
            }
        }

        public CollidableController getCollidableController()
        {
            return collidableController;
        }

        /// <summary>
        /// Shared ray search, up to 100 units. The hit may reach an object through its
        /// InteractiveObjectBehavior or, when allowed, through a visible InteractiveToken, which
        /// takes precedence. Only ray-actionable objects the user may control are returned, and the
        /// hit is passed to the manager for the pointer.
        /// </summary>
        internal static void findRayIntersectingInteractiveObject(ref InteractiveObject interactiveObject, Ray handRay, bool allowIntersectIOB, bool allowIntersectToken, InteractivityManager interactivityManager)
        {
            RaycastHit hit;
            GameObject go = UserInteractionManager.findIntersectingGameObject(handRay, out hit, 100.0f, 0f);

            if (go != null)
            {
                InteractiveObjectBehavior ioGO = null;
                if (allowIntersectIOB)
                {
                    ioGO = go.GetComponent<InteractiveObjectBehavior>();
                    if (ioGO == null)
                    {
                        ioGO = go.GetComponentInParent<InteractiveObjectBehavior>();
                    }
                }

                // A visible token overrides any behaviour found directly on the hit object.
                if (allowIntersectToken)
                {
                    InteractiveToken token = go.GetComponent<InteractiveToken>();
                    if (token == null)
                    {
                        token = go.GetComponentInParent<InteractiveToken>();
                    }

                    if (token != null && token.IsVisible)
                    {
                        ioGO = token.iob;
                    }
                }

                if (ioGO != null)
                {
                    InteractiveObject io = ioGO.interactiveObject;
                    if (io != null)
                    {
                        // Objects that only allow touch are never chosen by ray, and the ref
                        // argument keeps its previous value.
                        if (io.interactionTypeAllowed(InteractiveObject.InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute))
                        {
                            if (!io.hostOnlyControl || (io.hostOnlyControl && Settings.isHost))
                            {
                                interactiveObject = io;
                                if (interactivityManager != null)
                                {
                                    interactivityManager.setIntersectionPoint(hit);
                                }
                            }
                        }
                    }
                }
            }
        }
    }
}
