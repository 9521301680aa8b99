/*
 * Models one participant in a shared session. PlayerDescription turns strings into a player's
 * avatar, audio state and handedness when it is constructed, and Player turns that description
 * into tracked scene objects. StartTelemetry creates the head object and starts loading the avatar
 * in the background: a locally driven head for the user's own player, a centrally fed one for
 * anyone else. processPlayerEffectorSample routes incoming head and hand poses, but it only flags
 * missing hands, so Update builds them, drops hands whose samples lag the head by over a second,
 * and tears everything down after Remove. The fade region swaps avatar materials for alpha-blended
 * copies and back, keyed by avatar name, so convertToFadeMaterial must run before
 * convertToNormalMaterial.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI; 
using Assets.IxvoVo.Scripts.Multiplayer; 

namespace IxvoVo.Multiplayer
{
    /// <summary>
    /// Per-player settings shared by Player and the multiplayer code; the constructor resolves the
    /// avatar string into an AvatarChoice category.
    /// </summary>
    public class PlayerDescription
    {
        /// <summary>
        /// Set once in the constructor; Player.isSelf compares it with MultiplayerManager's self id
        /// to tell the local user's player from remote ones.
        /// </summary>
        public readonly long uniqueId;
        public string identifier;
        public float[] color = {1, 1, 0}; //YELLOW
        public readonly PlayerType playerType;
        /// <summary>
        /// Passed to CentrallyTelemeteredObject.Initialize so centrally fed head and hand objects
        /// receive this player's samples.
        /// </summary>
        public long flurryIdentifier;
        public string voiceName;
        public AvatarChoice avatarChoice = AvatarChoice.Simple;
        /// <summary>
        /// Avatar name used as the asset bundle key and as the key of Player's material switchers;
        /// isCompositeMask also tests its suffix.
        /// </summary>
        public string avatarChoiceString = "ICE cream cone";
        public readonly DeviceType deviceType;
        public string trackedAreaName;
        public string skeletonName;
        public bool isHost;
        public bool isForegroundOcclusion;
        public string deviceUniqueId;
        public AudioStateType audioState;
        /// <summary>
        /// Stays "right" when the constructor receives a null handedness.
        /// </summary>
        public string handedness="right";

        /// <summary>
        /// Reserved avatar name that maps to AvatarChoice.None, which gets no geometry and no
        /// fading.
        /// </summary>
        public const string NONE_AVATAR = "None";

		/// <summary>
		/// Every argument is stored, but avatarChoice is checked and may be replaced. avatarChoice
		/// must not be null because Equals is called on it. audioState must name an AudioStateType
		/// member, or Enum.Parse throws.
		/// </summary>
		public PlayerDescription(
            long unique_id, 
            string identifier, 
            PlayerType playerType, 
            float[] color, 
            long flurryIdentifier, 
            string deviceUniqueId,
            DeviceType deviceType, 
            string trackedAreaName, 
            string skeletonName, 
            string avatarChoice,
            string voiceName, 
            bool isHost, 
            bool isForegroundOcclusion,
            string audioState,
            string handedness)
        {
            this.uniqueId = unique_id;
            this.identifier = identifier;
            // Replaces the yellow default with whatever array the caller passes.
            this.color = color;
            this.playerType = playerType;
            this.flurryIdentifier = flurryIdentifier;
            this.deviceType = deviceType;
            this.trackedAreaName = trackedAreaName;
            this.skeletonName = skeletonName;
            this.avatarChoiceString = avatarChoice;

            // The order matters: "None" is tested before the existence lookup. An unknown name
            // falls back to the loader's default name and category. A known name is classed Simple
            // or Skeleton by its isSimple flag in avatarNameToPrefabNameMap.
            if (avatarChoice.Equals(NONE_AVATAR))  {
                this.avatarChoice = AvatarChoice.None;
            } else if (AssetBundleLoaderManager.Instance.AvatarExists(avatarChoice)==false) {
                this.avatarChoiceString = AssetBundleLoaderManager.Instance.DefaultAvatarName;
                this.avatarChoice = AssetBundleLoaderManager.Instance.DefaultAvatarChoice;
                Debug.Log("That avatar choice doesn't exist: " + avatarChoice + ", so correcting to " + this.avatarChoiceString);
            } else if (AssetBundleLoaderManager.Instance.avatarNameToPrefabNameMap[this.avatarChoiceString].isSimple==true) {
                this.avatarChoice = Assets.IxvoVo.Scripts.Multiplayer.AvatarChoice.Simple;
            } else {
                this.avatarChoice = Assets.IxvoVo.Scripts.Multiplayer.AvatarChoice.Skeleton;
            }

            this.voiceName = voiceName;
            this.isHost = isHost;
            this.isForegroundOcclusion = isForegroundOcclusion;
            this.deviceUniqueId = deviceUniqueId;
            // Parsing is case-sensitive, so "muted" would not match a member spelled "Muted" and
            // would throw.
            this.audioState = (AudioStateType)Enum.Parse(typeof(AudioStateType), audioState);
            if (handedness != null) {
                this.handedness = handedness;
            }

        }

        /// <summary>
        /// True when the avatar name ends in "Mask", for example "ICE cream cone Mask".
        /// processPlayerEffectorSample uses it to ignore hand samples for such avatars, so they
        /// never get hand objects.
        /// </summary>
        internal bool isCompositeMask()
        {
            if (this.avatarChoiceString.EndsWith("Mask")) {
                return true;
            } else {
                return false;
            }
        }
    }


    /// <summary>
    /// Scene component for one player. It owns the head and hand TelemeteredObjects parented under
    /// it, and it owns the per-avatar fade materials.
    /// </summary>
    public class Player : MonoBehaviour
    {
        /// <summary>
        /// -1 until some other code assigns a stage id.
        /// </summary>
        public long stageId = -1;

        public PlayerDescription playerDescription;
        /// <summary>
        /// Created by StartTelemetry. SetVisible and SetColor read it, and SetVisible has no null
        /// check, so StartTelemetry must have run first.
        /// </summary>
        public TelemeteredObject head;
        /// <summary>
        /// Stays null until a HAND_LEFT sample arrives and the next Update creates it.
        /// </summary>
        public TelemeteredObject handLeft;
        public TelemeteredObject handRight;
        public GameObject playerGameObject;
        /// <summary>
        /// Set true at the end of StartTelemetry and back to false by Remove through StopTelemetry.
        /// </summary>
        public bool telemetryStarted = false;

        /// <summary>
        /// Indicates that it should remove itself soon.
        /// </summary>
        private bool dead = false;

        /// <summary>
        /// Set by processPlayerEffectorSample and cleared by Update after it builds the hand. The
        /// sample that raised the flag is not applied to the new hand.
        /// </summary>
        private bool createLeftHand = false;
        private bool createRightHand = false; 

        /// <summary>
        /// Latest source timestamp per effector, written for every sample, including the user's
        /// own. Update compares hand entries with the head entry to find stale hands.
        /// </summary>
        Dictionary<PlayerEffectorType, DateTime> lastUpdateTime = new Dictionary<PlayerEffectorType, DateTime>();

        Material baseMaterial = null;


        /// <summary>
        /// Internal pose fields that this class never reads or writes.
        /// </summary>
        internal Vector3 offStagePos;
        internal Quaternion offStageRot;


        //fadeout support
        Dictionary<string, MaterialSwitcher> materialSwitchers = new Dictionary<string, MaterialSwitcher>();

        /// <summary>
        /// Holds two parallel lists built by convertToFadeMaterial. Index k in both lists refers to
        /// the k-th material slot when the avatar's renderers and their slots are walked in order.
        /// </summary>
        class MaterialSwitcher
        {
            public List<Material> fadeMaterials = new List<Material>();
            public List<Material> currentMaterials = new List<Material>();
        }

        public void SetPlayerDescription(PlayerDescription playerDescription)
        {
            this.playerDescription = playerDescription;
        }

        /// <summary>
        /// For the local user, unless Settings.selfTelemetryFromFlurry is set, the head and the
        /// controllers get LocalTelemeteredObjects that report through
        /// multiplayerManager.TelemetryUpdated, using effector indices 0 for the head, 1 for the
        /// left controller and 2 for the right. Every other case gets a centrally fed head keyed by
        /// flurryIdentifier. Call it once, after SetPlayerDescription.
        /// </summary>
        public void StartTelemetry(MultiplayerManager multiplayerManager)
        {
            Debug.Log("Starting telemetry for: "+playerDescription.identifier);
            if (isSelf() && !Settings.selfTelemetryFromFlurry)
            {
                head = new GameObject(playerDescription.uniqueId + "-Head").AddComponent<LocalTelemeteredObject>();
                (head as LocalTelemeteredObject).Initialize(0, true);
                this.head.TelemetryUpdated += new TelemetryUpdatedEventHandler(multiplayerManager.TelemetryUpdated);
                // Makes the local head follow the camera instead of remote samples.
                head.gameObject.AddComponent<AttachToCamera>();

                if (UserInteractionManager.Instance.HasControllers())
                {
                    GameObject leftControllerGO = UserInteractionManager.Instance.GetLeftController();
                    GameObject rightControllerGO = UserInteractionManager.Instance.GetRightController();
                    if (leftControllerGO != null)
                    {
                        LocalTelemeteredObject leftControllerLTO = leftControllerGO.AddComponent<LocalTelemeteredObject>();
                        if (leftControllerLTO!=null)
                        {
                            leftControllerLTO.Initialize(1, true);
                            // The controllers report through MultiplayerManager.Instance rather
                            // than the multiplayerManager argument.
                            leftControllerLTO.TelemetryUpdated += new TelemetryUpdatedEventHandler(MultiplayerManager.Instance.TelemetryUpdated);
                        }
                    }  
                    if (rightControllerGO != null)
                    {
                        LocalTelemeteredObject rightControllerLTO = rightControllerGO.AddComponent<LocalTelemeteredObject>();
                        if (rightControllerLTO!=null)
                        {
                            rightControllerLTO.Initialize(2, true);
                            rightControllerLTO.TelemetryUpdated += new TelemetryUpdatedEventHandler(MultiplayerManager.Instance.TelemetryUpdated);

                        }
                    }
                }
            }
            else
            {
                // CENTRAL
                head = new GameObject(playerDescription.uniqueId + "-Head").AddComponent<CentrallyTelemeteredObject>();
                (head as CentrallyTelemeteredObject).Initialize(playerDescription.flurryIdentifier, 0, false);

            }
            // Passing false keeps the head's local pose, so it sits at the player's origin and not
            // at its former world position.
            head.transform.SetParent(this.transform, false);

            if (playerDescription.avatarChoice==AvatarChoice.Simple)
            {
                string currentAvatarChoice = playerDescription.avatarChoiceString;
                GameObject parentObj = EntityManager.Instance.getIcePlayersRootObject();
                // The load is asynchronous, so currentAvatarChoice is captured for the callback to
                // compare against the description later. Only Simple avatars take this path; other
                // categories are hidden right away through SetVisible(false).
                AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.Avatar, currentAvatarChoice, parentObj, null,
                    () => {
                        //don't process this callbackif the avatar type has changed in the time it takes for
                        //the asset to be requested and loaded.  This is common if we have a lot of scrubbing in the editor
                        if (currentAvatarChoice.Equals(playerDescription.avatarChoiceString))
                        {
                            // Uses copies of the cached prefab's head and body, so every player
                            // gets its own geometry.
                            SimpleAvatarGeometryContainer simpleAvatarGeometryContainer = AssetBundleLoaderManager.Instance.avatarPrefabCache[currentAvatarChoice].GetComponentInChildren<SimpleAvatarGeometryContainer>();
                            GameObject headGO = simpleAvatarGeometryContainer.GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.Head);
                            GameObject bodyGO = simpleAvatarGeometryContainer.GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.Body);
                            //these layers determine what resolution the mask shows up at
                            if (playerDescription.avatarChoice == AvatarChoice.Simple && playerDescription.avatarChoiceString.Equals("ICE cream cone Mask"))
                            {
                                headGO.layer = LayerMask.NameToLayer("SubtractionLowResMask");
                                bodyGO.layer = LayerMask.NameToLayer("SubtractionLowResMask");
                            }
                            // The local user's own head and body are created but kept inactive, so
                            // the user does not see their own avatar.
                            headGO.SetActive(!isSelf());
                            bodyGO.SetActive(!isSelf());
                            if (head != null)
                            {
                                // Skipped if head is null by the time the bundle finishes loading.
                                head.assignParts(new GameObject[] { headGO, bodyGO }, true);

                            }
                            SetNameTagText(bodyGO, playerDescription.identifier);
                            // Applies the stored colour now that the head has a child to tint.
                            SetColor(playerDescription.color);
                            if (!currentAvatarChoice.Equals(playerDescription.avatarChoiceString))
                            {
                                MultiplayerManager.Instance.hidePlayerAvatar(this);
                                MultiplayerManager.Instance.makeVisiblePlayerAvatar(this);
                            }
                        } else
                        {
                            Debug.Log("Avatar choice changed from the time the asset bundle loading was request to now. REQUESTED:"+ currentAvatarChoice+" NOW:"+playerDescription.avatarChoiceString);
                        }
                    });
            } else
            {
                SetVisible(false);
            }
            // A saved head height overrides the tracked height only when it parses to a positive
            // number: "1.65" gives OverrideHeight(1.65), while "0" or "abc" leave the head
            // unchanged.
            string headHeightStr = PlayerPrefs.GetString("HeadHeight");
            if (headHeightStr != null) {
                float userSpecifiedHeadHeight = 0;
                bool test = float.TryParse(headHeightStr, out userSpecifiedHeadHeight);
                if (test && userSpecifiedHeadHeight > 0) {
                    //last saved headHeight from in-Room calibration exists and is parse-able
                    head.OverrideHeight(userSpecifiedHeadHeight);
                }
            }

            telemetryStarted = true;
        }

        /// <summary>
        /// Writes newName into every UI Text in root and its children, including inactive-free ones
        /// only as GetComponentsInChildren returns them.
        /// </summary>
        public void SetNameTagText(GameObject root, string newName) {
            Text[] texts = root.GetComponentsInChildren<Text>();
            foreach (Text txt in texts) {
                txt.text = newName;
            }
        }

        /// <summary>
        /// Requires playerDescription to be set; compares against the id MultiplayerManager reports
        /// for the local user.
        /// </summary>
        bool isSelf() {
            return (MultiplayerManager.Instance.getUniqueSelfId() == playerDescription.uniqueId);
        }

        /// <summary>
        /// The timestamp is stored before anything else, so Update's staleness check sees every
        /// sample. The pose itself is applied only to remote players, or to the user's own player
        /// when self telemetry comes from Flurry.
        /// </summary>
        public void processPlayerEffectorSample(DateTime sourceTimestamp, PlayerEffectorType effectorType, Vector3 position, Quaternion orientation)
        {
            lastUpdateTime[effectorType] = sourceTimestamp;
            if ((isSelf()==false || Settings.selfTelemetryFromFlurry )) {
                switch (effectorType) {
                    case PlayerEffectorType.HEAD:
                        if (head != null) {
                            head.UpdateTelemetryData(sourceTimestamp, position, orientation, true);
                        }
                        break;
                    case PlayerEffectorType.HAND_LEFT:
                        // Hands are never created for composite-mask avatars.
                        if (!this.playerDescription.isCompositeMask()) {
                            // Creation is deferred to Update. This sample is dropped and later
                            // samples drive the new hand.
                            if (handLeft == null) {
                                createLeftHand = true;
                            } else {
                                handLeft.UpdateTelemetryData(sourceTimestamp, position, orientation, true);
                            }
                        }
                        break;
                    case PlayerEffectorType.HAND_RIGHT:
                        if (!this.playerDescription.isCompositeMask()) {
                            if (handRight == null) {
                                createRightHand = true;
                            } else {
                                handRight.UpdateTelemetryData(sourceTimestamp, position, orientation, true);
                            }
                        }
                        break;
                    default:
                        Debug.Log("Ignoring unknown PlayerEffectorType in Player.processPlayerEffectorSample: " + effectorType);
                        break;
                }
            }
        }

        /// <summary>
        /// Only clears the flag; the objects are destroyed by Update once Remove has set dead.
        /// </summary>
        private void StopTelemetry()
        {
            this.telemetryStarted = false;
        }

        /// <summary>
        /// Marks the player for removal. The next Update destroys the head, the hands and this
        /// GameObject.
        /// </summary>
        public void Remove()
        {
            StopTelemetry();
            this.dead = true;
        }

        public void Start()
        {
            Debug.Log(gameObject.name + " started.");

        }

        /// <summary>
        /// Runs each frame in a fixed order: build flagged hands, mark stale hands, mark everything
        /// if dead, then destroy.
        /// </summary>
        public void Update()
        {

            // Each new hand starts its own bundle load. The callback looks up the
            // avatarChoiceString that was in use when the hand was requested.
            if (createLeftHand)
            {
                // Hands are always centrally fed and use effector indices 1 and 2, the same
                // indices used by the local controllers in StartTelemetry.
                handLeft = new GameObject(playerDescription.uniqueId + "-HandLeft").AddComponent<CentrallyTelemeteredObject>();
                (handLeft as CentrallyTelemeteredObject).Initialize(playerDescription.flurryIdentifier, 1, false);
                handLeft.transform.SetParent(this.transform, false);
                if (playerDescription.avatarChoice == AvatarChoice.Simple)
                {
                    GameObject parentObj = EntityManager.Instance.getIcePlayersRootObject();
                    string handAvatarChoice = playerDescription.avatarChoiceString;
                    AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.Avatar, handAvatarChoice, parentObj, null,
                        () => {
                            SimpleAvatarGeometryContainer simpleAvatarGeometryContainer = AssetBundleLoaderManager.Instance.avatarPrefabCache[handAvatarChoice].GetComponentInChildren<SimpleAvatarGeometryContainer>();
                            // The null test skips assignment if the hand was destroyed or cleared
                            // before the bundle finished loading.
                            if (handLeft != null)
                            {
                                handLeft.assignParts(new GameObject[] { simpleAvatarGeometryContainer.GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.LeftHand) }, false);
                            }
                        });

                }
                // Clearing the flag here means one request builds one hand, even when several
                // samples arrived in the same frame.
                createLeftHand = false;
            }

            if (createRightHand)
            {
                handRight = new GameObject(playerDescription.uniqueId + "-HandRight").AddComponent<CentrallyTelemeteredObject>();
                (handRight as CentrallyTelemeteredObject).Initialize(playerDescription.flurryIdentifier, 2, false);
                handRight.transform.SetParent(this.transform, false);
                if (playerDescription.avatarChoice == AvatarChoice.Simple)
                {
                    GameObject parentObj = EntityManager.Instance.getIcePlayersRootObject();
                    string handAvatarChoice = playerDescription.avatarChoiceString;
                    AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.Avatar, handAvatarChoice, parentObj, null,
                        () => {
                            SimpleAvatarGeometryContainer simpleAvatarGeometryContainer = AssetBundleLoaderManager.Instance.avatarPrefabCache[handAvatarChoice].GetComponentInChildren<SimpleAvatarGeometryContainer>();
                            if (handRight != null)
                                handRight.assignParts(new GameObject[] { simpleAvatarGeometryContainer.GetCopyOfSimpleAvatarBodyPart(EntityManager.AvatarPart.RightHand) },false);
                        });
                }
                createRightHand = false;
            }

            bool destroyHead = false;
            bool destroyHandLeft = false;
            bool destroyHandRight = false;

            //destroy efector objects if they haven't been updated in a second
            //if DEAD==true, destroy regardless 
            
            if (!isSelf() && handLeft != null &&  lastUpdateTime.ContainsKey(PlayerEffectorType.HEAD) && lastUpdateTime.ContainsKey(PlayerEffectorType.HAND_LEFT))
            {
                TimeSpan ts = (lastUpdateTime[PlayerEffectorType.HEAD] - lastUpdateTime[PlayerEffectorType.HAND_LEFT]);
                if (ts.TotalSeconds > 1.0)
                    destroyHandLeft = true;
            }
            if (!isSelf() && handRight != null && lastUpdateTime.ContainsKey(PlayerEffectorType.HEAD) && lastUpdateTime.ContainsKey(PlayerEffectorType.HAND_RIGHT))
            {
                TimeSpan ts = (lastUpdateTime[PlayerEffectorType.HEAD] - lastUpdateTime[PlayerEffectorType.HAND_RIGHT]);
                if (ts.TotalSeconds > 1.0)
                    destroyHandRight = true;
            }

            // Removal destroys whichever effector objects exist, whether or not they are stale.
            if (this.dead == true)
            {
                if (head != null)
                    destroyHead = true;
                if (handLeft != null)
                    destroyHandLeft = true;
                if (handRight != null)
                    destroyHandRight = true;
            }

            if (destroyHead == true)
            {
                // The "__Destroy__" suffix marks the object in the hierarchy until Unity destroys
                // it later in the frame.
                head.gameObject.name += "__Destroy__";
                Destroy(head.gameObject);

            }
            if (destroyHandLeft == true)
            {
                handLeft.gameObject.name += "__Destroy__";
                Destroy(handLeft.gameObject);
            }
            if (destroyHandRight == true)
            {
                handRight.gameObject.name += "__Destroy__";
                Destroy(handRight.gameObject);
            }

            // The player object goes last, after its effector children have been queued for
            // destruction.
            if (this.dead == true)
            {
                gameObject.name += "__Destroy__";
                Destroy(gameObject);
            }
         }

        /// <summary>
        /// Stores the new colour even when nothing can be tinted yet. Only the head's first child
        /// gets the colour, which in the avatar callback is the head copy from assignParts.
        /// </summary>
        public void SetColor(float[] newColor)
        {
            playerDescription.color = newColor;

            if (head!=null && head.gameObject != null && head.gameObject.transform.childCount>0) {
                GameObjectUtilities.setMaterialColor(head.gameObject.transform.GetChild(0).gameObject, playerDescription.color);
            }
        }

        /// <summary>
        /// triggers the function poassed in on every child
        /// in GO, not recursive.
        /// </summary>
        public static void forEachChild(GameObject go, Func<GameObject, int> execute)
        {
            int childCount = go.transform.childCount;
            for (int i = 0; i <childCount; i++)
            {
                Transform child = go.transform.GetChild(i);
                execute(child.gameObject);
            }
        }
        /// <summary>
        /// Hides the object and turns off its colliders. The 0 exists only to fit
        /// Func&lt;GameObject, int&gt;.
        /// </summary>
        public static int setInactive(GameObject go)
        {
            go.SetActive(false);
            EntityManager.setCollidersUsability(go, false);
            return 0;
        }

        public static int setActive(GameObject go)
        {
            go.SetActive(true);
            EntityManager.setCollidersUsability(go, true);
            return 0;
        }

        /// <summary>
        /// Toggles the direct children of the head and of any existing hands, which hold the avatar
        /// parts, and leaves the effector objects themselves active so their telemetry keeps
        /// updating.
        /// </summary>
        public void SetVisible(bool visible) {
            Func<GameObject, int> GOvisiblefunc = setActive;
            if (!visible)
            {
                GOvisiblefunc = setInactive; //the reason we assign the function pointer to this rather than assigning just visible is because since the first item doesn't exist we dont have anything to reassign. 
            }
            forEachChild(head.gameObject, GOvisiblefunc);
            if (handLeft != null)
            {
                forEachChild(handLeft.gameObject, GOvisiblefunc);
            }
            if (handRight != null)
            {
                forEachChild(handRight.gameObject, GOvisiblefunc);
            }
        }


        #region Fadeout functions
        /// <summary>
        /// Builds, once per avatar name, alpha-blended Standard-shader copies of every material on
        /// the avatar, then swaps them in. Simple avatars use this player's own hierarchy, but only
        /// once the head exists. Skeleton avatars use the avatar object of the player's OptiTrack
        /// streaming client. None returns at once.
        /// </summary>
        internal void convertToFadeMaterial()
        {
            if (playerDescription.avatarChoice == AvatarChoice.None)
                return;
            GameObject avatarGO = null;



            //
            //get the avatar's revelant avatar gameobject
            //
            if (playerDescription.avatarChoice == AvatarChoice.Simple)
            {
                if (head != null)
                    avatarGO = this.gameObject;
            }
            else if (playerDescription.avatarChoice == AvatarChoice.Skeleton)
            {
                OptitrackToFlurryStreamingClient ftsc = OptiTrackManager.Instance.getFlurryClientForPlayer(this);
                if (ftsc != null)
                {
                    avatarGO = ftsc.avatarObject;
                }
            }

            if (avatarGO == null)
            {
                return;
            }

            MaterialSwitcher ms = null;
            //
            // create the material switcher if it doesn't exist
            //
            if (materialSwitchers.ContainsKey(playerDescription.avatarChoiceString)==false)
            {
                ms = new MaterialSwitcher();
                materialSwitchers.Add(playerDescription.avatarChoiceString, ms);

                Debug.Log("Creating fade material for : " + playerDescription.avatarChoiceString+" ("+playerDescription.identifier+")");
                // Passing true includes inactive renderers, such as the local user's hidden head
                // and body.
                Renderer[] allRenderersInAvatarGO = avatarGO.GetComponentsInChildren<Renderer>(true);
                for (int i = 0; i < allRenderersInAvatarGO.Length; i++)
                {
                    for (int j = 0; j < allRenderersInAvatarGO[i].materials.Length; j++)
                    {
                        // Each copy keeps the source colour and main texture and turns on alpha
                        // blending: source alpha over one-minus-source-alpha, no depth writes, and
                        // the transparent render queue. This lets updateFadeMaterial fade it by
                        // alpha alone.
                        Material fadeMaterial = new Material(Shader.Find("Standard"));
                        if (fadeMaterial.HasProperty("_Color"))
                            fadeMaterial.SetColor("_Color",allRenderersInAvatarGO[i].materials[j].color);
                        fadeMaterial.SetTexture("_MainTex", allRenderersInAvatarGO[i].materials[j].GetTexture("_MainTex"));
                        fadeMaterial.SetFloat("_Mode", 2f);
                        fadeMaterial.SetInt("_SrcBlend", (int)UnityEngine.Rendering.BlendMode.SrcAlpha);
                        fadeMaterial.SetInt("_DstBlend", (int)UnityEngine.Rendering.BlendMode.OneMinusSrcAlpha);
                        fadeMaterial.SetInt("_ZWrite", 0);
                        fadeMaterial.DisableKeyword("_ALPHATEST_ON");
                        fadeMaterial.EnableKeyword("_ALPHABLEND_ON");
                        fadeMaterial.DisableKeyword("_ALPHAPREMULTIPLY_ON");
                        fadeMaterial.renderQueue = 3000;

                        ms.currentMaterials.Add(allRenderersInAvatarGO[i].materials[j]);
                        ms.fadeMaterials.Add(fadeMaterial);
                    }
                }
                
            }


            ms = materialSwitchers[playerDescription.avatarChoiceString];
            Renderer[] allRenderersInAvatarGO2 = avatarGO.GetComponentsInChildren<Renderer>(true);

            //
            // Swap materials
            //
            int count2 = 0;
            for (int i = 0; i < allRenderersInAvatarGO2.Length; i++)
            {
                // Renderers with no slots added nothing to the lists, so skipping them keeps the
                // counter aligned.
                if (allRenderersInAvatarGO2[i].materials.Length == 0)
                    continue;

                Material[] newMaterials = new Material[allRenderersInAvatarGO2[i].materials.Length];
                for (int j = 0; j < allRenderersInAvatarGO2[i].materials.Length; j++)
                {  
                    if (count2 < ms.fadeMaterials.Count)
                        newMaterials[j] = ms.fadeMaterials[count2];
                    else
                        newMaterials[j] = allRenderersInAvatarGO2[i].materials[j];
                    count2++;
                }
                allRenderersInAvatarGO2[i].materials = newMaterials;
            }
        }

        /// <summary>
        /// percentOpaque 0 = trasnparent 
        /// percentOpaque 1 = opaque
        /// </summary>
        internal void updateFadeMaterial(float percentOpaque)
        {
            if (playerDescription.avatarChoice == AvatarChoice.None)
                return;
            GameObject avatarGO = null;

            //
            //get the avatar's revelant avatar gameobject
            //
            if (playerDescription.avatarChoice == AvatarChoice.Simple)
            {
                if (head != null)
                    avatarGO = this.gameObject;
            }
            else if (playerDescription.avatarChoice == AvatarChoice.Skeleton)
            {
                OptitrackToFlurryStreamingClient ftsc = OptiTrackManager.Instance.getFlurryClientForPlayer(this);
                if (ftsc != null)
                {
                    avatarGO = ftsc.avatarObject;
                }
            }

            if (avatarGO == null)
            {
                return;
            }
            //
            //if the material switcher doesn't exist, recreate it. This can happen if the user toggles the
            //avatar and doesn't have both avatars already cached
            // (The barriers between the two are due to the fact that avatars are added as
            //  children of an invisible parent until they are loaded.  That makes it difficult to tell when
            // they've been fully loaded vs some partial)
            //
            if (materialSwitchers.ContainsKey(playerDescription.avatarChoiceString) == false)
            {
                Debug.Log("Missing fade material for : " + playerDescription.avatarChoiceString+" ("+playerDescription.identifier+"), so recreating.");
                convertToFadeMaterial();
                return;
            }


            MaterialSwitcher ms = materialSwitchers[playerDescription.avatarChoiceString];
            Renderer[] allRenderersInAvatarGO = avatarGO.GetComponentsInChildren<Renderer>(true);

            int count2 = 0;
            for (int i = 0; i < allRenderersInAvatarGO.Length; i++)
            {
                for (int j = 0; j < allRenderersInAvatarGO[i].materials.Length; j++)
                {
                    if (allRenderersInAvatarGO[i].materials[j].HasProperty("_Color")) {
                        Color c = allRenderersInAvatarGO[i].materials[j].color;
                        allRenderersInAvatarGO[i].materials[j].color = new Color(c.r, c.g, c.b, percentOpaque);
                    }
                    count2++;
                }
            }
        }

        /// <summary>
        /// put the avatar back to original material
        /// </summary>
        internal void convertToNormalMaterial()
        {
            if (playerDescription.avatarChoice == AvatarChoice.None)
                return;
            GameObject avatarGO = null;
            MaterialSwitcher ms = null;


            //
            //get the avatar's revelant avatar gameobject
            //
            if (playerDescription.avatarChoice == AvatarChoice.Simple)
            {
                if (head != null)
                    avatarGO = this.gameObject;
            }
            else if (playerDescription.avatarChoice == AvatarChoice.Skeleton)
            {
                OptitrackToFlurryStreamingClient ftsc = OptiTrackManager.Instance.getFlurryClientForPlayer(this);
                if (ftsc != null)
                {
                    avatarGO = ftsc.avatarObject;
                }
            }

            if (avatarGO == null) {
                return;
            }
            // Any alpha that updateFadeMaterial set on the fade copies is left behind, because the
            // recorded originals are put back in their place.
            ms = materialSwitchers[playerDescription.avatarChoiceString];
            Renderer[] allRenderersInAvatarGO2 = avatarGO.GetComponentsInChildren<Renderer>(true);

            //
            // Swap materials
            //
            int count2 = 0;
            for (int i = 0; i < allRenderersInAvatarGO2.Length; i++)
            {
                if (allRenderersInAvatarGO2[i].materials.Length == 0)
                    continue;

                Material[] newMaterials = new Material[allRenderersInAvatarGO2[i].materials.Length];
                for (int j = 0; j < allRenderersInAvatarGO2[i].materials.Length; j++)
                {
                    // Slots past the recorded count keep whatever they currently hold, matching
                    // the rule used when the fade materials were swapped in.
                    if (count2 < ms.currentMaterials.Count)
                        newMaterials[j] = ms.currentMaterials[count2];
                    else
                        newMaterials[j] = allRenderersInAvatarGO2[i].materials[j];
                    count2++;
                }
                allRenderersInAvatarGO2[i].materials = newMaterials;
            }
        }
        #endregion
    }

}
