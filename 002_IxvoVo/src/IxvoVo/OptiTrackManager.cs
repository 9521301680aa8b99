/*
 * Tracks one OptitrackToFlurryStreamingClient for each player, keyed by the player's
 * flurryIdentifier, alongside the local OptitrackStreamingClient. SetVisibleOptiTrackAvatar
 * creates a player's client on demand and loads the avatar asset bundle under the client's attach
 * point. When the load finishes, it links the avatar to the player and calls
 * putAvatarUnderRightStage. That method parents the client under a GameObject named "Stage " plus
 * an id, creating and placing that object when needed. Stage objects are found only by name
 * through GameObject.Find, so that naming scheme is what ties players to stages. Awake must run
 * before any other method, because it creates the dictionary.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using System;
using UnityEngine.Events;
using IxvoVo.Multiplayer;

namespace IxvoVo
{
    public class OptiTrackManager : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it points at whichever instance woke last.
        /// </summary>
        public static OptiTrackManager Instance { get; private set; }

        // for the local authors own objects
        public OptitrackStreamingClient SelfStreamingClient;

        // for remote streaming clients using Flurry
        public OptitrackToFlurryStreamingClient FlurryClientPrefab;

        public GameObject AvatarOverridePrefab;

        /// <summary>
        /// When set, every call to putAvatarUnderRightStage repositions the stage object, except for
        /// an off-stage remote avatar, which follows its off-stage pose. Nothing
        /// in this class clears it.
        /// </summary>
        [HideInInspector]
        public bool StagesChanged = false;

        /// <summary>
        /// Keyed by playerDescription.flurryIdentifier; entries are added only by
        /// createFlurryClientForPlayer and removed only by RemovePlayer.
        /// </summary>
        private Dictionary<long, OptitrackToFlurryStreamingClient> streamingClients;


        /// <summary>
        /// Awake event. This event is called before anything else in this script
        /// </summary>
        private void Awake()
        {
            Instance = this;
            streamingClients = new Dictionary<long, OptitrackToFlurryStreamingClient>();
        }

        public void SetVisibleOptiTrackAvatar(Multiplayer.Player player, bool visible, bool isLocalPlayer)
        {
            // Looks up the player's client and creates and registers it on the first call for that
            // player.
            OptitrackToFlurryStreamingClient client = getFlurryClientForPlayer(player);
            if (client == null)
            {
                client = createFlurryClientForPlayer(player);
            }
            if (client != null)
            {
                if (client.avatarObject == null)
                {
                    // Stops a second call made during a load from starting another bundle load;
                    // that call returns without applying its visible value, so the visibility
                    // passed with the first call wins.
                    if (client.loading)
                    {
                        return;
                    }
                    client.loading = true;
                    AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.Avatar, player.playerDescription.avatarChoiceString, null, client.AvatarAttachPoint.gameObject, () =>
                    {

                        // Relies on the bundle loader placing the avatar instance as the first
                        // child of AvatarAttachPoint.
                        GameObject copyAvatarBuildClone = client.AvatarAttachPoint.GetChild(0).gameObject;
                        copyAvatarBuildClone.SetActive(true);

                        SceneAnalyzer.Instance.addVertices(copyAvatarBuildClone);
                        player.SetNameTagText(copyAvatarBuildClone, player.playerDescription.identifier);
                        FlurrySkeletonAnimator avatar = copyAvatarBuildClone.GetComponent<FlurrySkeletonAnimator>();
                        if (avatar != null)
                        {
                            avatar.SetPlayer(player, isLocalPlayer);
                            if (isLocalPlayer)
                            {
                                avatar.tryToAttachInteractivityToHands = true;
                            }
                        }
                        else
                        {
                            Debug.Log(
                                "Avatar prefab " + player.playerDescription.avatarChoiceString + " does not have a FlurrySkeletonAnimator component. You should add one");
                        }
                        // SetAvatar has to come before the visibility lines below, which read
                        // client.avatarObject.
                        client.SetAvatar(copyAvatarBuildClone);
                        // Reparents the client under its stage now that an avatar exists; the call
                        // returns early only when no client is registered.
                        putAvatarUnderRightStage(player);
                        if (!isLocalPlayer)
                        {
                            // The social distance circle follows the "Hips" child when the avatar
                            // has one, otherwise the avatar root.
                            Transform objectHipZettaMethod = copyAvatarBuildClone.transform.Find("Hips");
                            if (objectHipZettaMethod == null)
                            {
                                objectHipZettaMethod = copyAvatarBuildClone.transform;
                            }
                            MultiplayerManager.Instance.addSocialDistanceCircleToObject(copyAvatarBuildClone.transform, objectHipZettaMethod.gameObject);


                        }
                        // Visibility and collider usability are set together, so they stay in step
                        // for a hidden avatar.
                        client.avatarObject.SetActive(visible);
                        EntityManager.setCollidersUsability(client.avatarObject, visible);
                        client.loading = false;
                    });

                }
                else if (client.avatarObject != null)
                {
                    // The avatar is already loaded, so only visibility and colliders change and
                    // nothing is reloaded.
                    client.avatarObject.SetActive(visible);
                    EntityManager.setCollidersUsability(client.avatarObject, visible);
                }
            }
        }

        /// <summary>
        /// Only acts on an existing client and never creates one, so a player with no client is
        /// ignored.
        /// </summary>
        public void SetVRMenuVisibility(Multiplayer.Player player, bool visible)
        {
            OptitrackToFlurryStreamingClient client = getFlurryClientForPlayer(player);
            if (client != null)
            {
                client.SetVRMenuVisibility(visible);
            }
        }

        /// <summary>
        /// Removes only the avatar; the client object and its dictionary entry stay, unlike
        /// RemovePlayer.
        /// </summary>
        public void DestroyOptiTrackAvatar(Multiplayer.Player player)
        {
            OptitrackToFlurryStreamingClient client = getFlurryClientForPlayer(player);
            if (client != null)
            {
                client.DestroyAvatar();
            }
        }

        public OptitrackStreamingClient getOptitrackClient()
        {
            return SelfStreamingClient;
        }

        public OptitrackToFlurryStreamingClient getFlurryClientForPlayer(Multiplayer.Player player)
        {
            // we don't find null players of course
            if (player == null)
            {
                // Null returns null, and so does an unknown flurryIdentifier; callers create the
                // client themselves.
                return null;
            }
            var to = default(OptitrackToFlurryStreamingClient);
            // first do a lookup by flurryIdentifier, we need to find if we already have a client for this player
            long id = player.playerDescription.flurryIdentifier;
            if (streamingClients.TryGetValue(id, out to))
            {
                return to;
            }
            // we failed to find the player! We will later need to create it when it arrives


            return null;
        }

        /// <summary>
        /// Dictionary.Add throws when the flurryIdentifier is already registered, so callers look
        /// up first, as SetVisibleOptiTrackAvatar does.
        /// </summary>
        public OptitrackToFlurryStreamingClient createFlurryClientForPlayer(Multiplayer.Player player)
        {
            OptitrackToFlurryStreamingClient va = Instantiate(FlurryClientPrefab);
            va.SkeletonName = player.playerDescription.skeletonName;

            streamingClients.Add(player.playerDescription.flurryIdentifier, va);
            return va;
        }

        /// <summary>
        /// An unknown id is a no-op; otherwise the entry is dropped before the client GameObject is
        /// destroyed.
        /// </summary>
        public void RemovePlayer(long playerId)
        {
            var to = default(OptitrackToFlurryStreamingClient);
            if (streamingClients.TryGetValue(playerId, out to))
            {
                streamingClients.Remove(playerId);
                Destroy(to.gameObject);
            }
        }

        public AvatarBodyParts getAvatarBodyPartsForPlayer(long playerId)
        {
            // An id of 0 returns the body parts of the first client the dictionary enumerates,
            // with no fixed order among several clients, or null when it has no avatar.
            if (playerId == 0 && streamingClients.Count > 0)
            {
                var enumerator = streamingClients.Values.GetEnumerator();
                enumerator.MoveNext();
                return enumerator.Current != null && enumerator.Current.avatarObject != null ? enumerator.Current.avatarObject.GetComponent<AvatarBodyParts>() : null;
            }
            var to = default(OptitrackToFlurryStreamingClient);
            if (streamingClients.TryGetValue(playerId, out to) && to != null && to.avatarObject != null)
            {
                return to.avatarObject.GetComponent<AvatarBodyParts>();
            }
            return null;
        }

        /// <summary>
        /// Picks the stage object for the player. A remote player whose stageId equals OFF_STAGE_ID
        /// gets a private "Stage " + uniqueId object under a shared "Stage -998" object, moved to
        /// offStagePos/offStageRot on every call. Any other player, for example one at stage 5,
        /// shares "Stage 5" under the ice players root object.
        /// </summary>
        public void putAvatarUnderRightStage(Multiplayer.Player player)
        {

            bool needsAttach = false;
            bool newStage = false;
            GameObject justBefore = null;
            OptitrackToFlurryStreamingClient client = getFlurryClientForPlayer(player);
            if (client == null)
            {
                return;
            }

            GameObject obj = null;
            // Only remote players are remapped; the local player keeps its own stageId even when
            // it is off stage.
            long lookup = player.stageId;
            if (MultiplayerManager.Instance.getUniqueSelfId() != player.playerDescription.uniqueId)  // don't putting local to hidden location
            {
                if (player.stageId == EntityManager.OFF_STAGE_ID)
                {
                    lookup = EntityManager.OTHERS_OFF_STAGE_ID;
                }
            }
            // An existing parent is kept only if its name already matches the target stage; a
            // missing parent always forces an attach.
            if(client.transform.parent != null)
            {
                obj = client.transform.parent.gameObject;
                if (obj.name.StartsWith("Stage "))
                {
                    // Remembers the previous stage object, so a player moving to stage -1 can take
                    // over its pose below.
                    justBefore = obj;
                }
                if (lookup != EntityManager.OTHERS_OFF_STAGE_ID)
                {
                    if (!obj.name.Equals("Stage " + lookup))
                    {
                        needsAttach = true;
                    }
                }
                else if (!obj.name.Equals("Stage " + player.playerDescription.uniqueId))
                {
                    needsAttach = true;
                }
            }
            else
            {
                needsAttach = true;
            }
            if (needsAttach)
            {
                if (lookup != EntityManager.OTHERS_OFF_STAGE_ID)
                {
                    obj = GameObject.Find("Stage " + lookup);
                }
                else
                {
                    obj = GameObject.Find("Stage " + player.playerDescription.uniqueId);
                }

                // No stage object with that name exists yet, so one is created under the matching
                // root.
                if (obj == null)
                {
                    if (lookup != EntityManager.OTHERS_OFF_STAGE_ID)
                    {
                        obj = new GameObject("Stage " + lookup);
                        obj.transform.SetParent(EntityManager.Instance.getIcePlayersRootObject().transform, false);
                    }
                    else
                    {
                        obj = new GameObject("Stage " + player.playerDescription.uniqueId);
                        // Shared parent that groups every per-player off-stage object; it is
                        // created once and then found by name.
                        GameObject avatarsOnly = GameObject.Find("Stage " + -998L);
                        if (avatarsOnly == null)
                        {
                            avatarsOnly = new GameObject("Stage " + -998L);
                            avatarsOnly.transform.SetParent(EntityManager.Instance.getIcePlayersRootObject().transform,
                                false);
                        }

                        obj.transform.SetParent(avatarsOnly.transform, false);
                    }

                    // Forces the positioning block below to place the new stage object.
                    newStage = true;
                }
                // Passing false keeps the client's local transform, so the client moves with its
                // stage object.
                client.transform.SetParent(obj.transform, false);
                // On a move to stage -1, the target stage object copies the previous stage's local
                // pose.
                if (player.stageId == -1 && justBefore != null)
                {
                    obj.transform.localPosition = justBefore.transform.localPosition;
                    obj.transform.localRotation = justBefore.transform.localRotation;
                }
            }

            // Off-stage remote avatars follow the player's off-stage pose in world space, whether
            // or not the client was reattached.
            if (lookup == EntityManager.OTHERS_OFF_STAGE_ID)
            {
                if (client.transform.parent != null)
                {
                    GameObject mca = client.transform.parent.gameObject;
                    mca.transform.position = player.offStagePos;
                    mca.transform.rotation = player.offStageRot;
                }
            }
            // Unless it holds an off-stage remote avatar, repositions the stage object when stages
            // changed, when it was just created, or, for
            // the local player at stage -999, when it has drifted from the last off-stage pose;
            // otherwise an existing stage object keeps its transform.
            if (lookup != EntityManager.OTHERS_OFF_STAGE_ID && (StagesChanged || newStage || (( MultiplayerManager.Instance.getUniqueSelfId() == player.playerDescription.uniqueId && player.stageId == EntityManager.OFF_STAGE_ID) &&
                (!obj.transform.position.Equals(EntityManager.Instance.lastOffStageLocation) ||
                 !obj.transform.rotation.Equals(EntityManager.Instance.lastOffStageRotation)))))
            {
                bool positionSet = false;
                // Stage -1 never asks for a VR destination and falls through to the fallback
                // below.
                if (player.stageId != -1)
                {
                    VRDestination destination = EntityManager.Instance.getVRDestination(player.stageId);
                    if (destination != null)
                    {
                        // Uses the destination's eye x and z with its floor height as y, so the
                        // stage sits on the floor under the eye, facing the destination's
                        // direction.
                        obj.transform.localPosition = new Vector3(destination.getUnityEye().x, destination.floorHeight, destination.getUnityEye().z);
                        obj.transform.localRotation = Quaternion.LookRotation(destination.getUnityDirection());
                        positionSet = true;
                    }
                    else if (player.stageId == EntityManager.OFF_STAGE_ID && player.playerDescription.uniqueId == MultiplayerManager.Instance.getUniqueSelfId())
                    {
                        // The local player off stage with no VR destination is placed at the last
                        // recorded off-stage pose, in world space.
                        obj.transform.position = EntityManager.Instance.lastOffStageLocation;
                        obj.transform.rotation = EntityManager.Instance.lastOffStageRotation;
                        positionSet = true;
                    }
                }

                if (!positionSet)
                {
                    // Stage -1 with no previous stage is centred on the scene geometry; with a
                    // previous stage, it keeps the pose copied above.
                    if (player.stageId == -1 && justBefore == null)
                    {
                        Vector3 centerOfGeometry = EntityManager.Instance.getCenterOfGeometry();
                        obj.transform.localPosition = centerOfGeometry;
                        obj.transform.localRotation = Quaternion.identity;
                    }
                    else if (player.stageId != -1)
                    {
                        // Any other stage with no destination lands at its parent's origin with no
                        // rotation.
                        obj.transform.localPosition = Vector3.zero;
                        obj.transform.localRotation = Quaternion.identity;
                    }
                }
            }
        }



    }

}
