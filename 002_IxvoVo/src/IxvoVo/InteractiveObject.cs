using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo
{
    public class InteractiveObject
    {
        /// <summary>
        /// Compares by reference, because InteractiveTriggerType is a class with no equality
        /// override. Another instance with the same type and mask does not match.
        /// </summary>
        public static bool Contains(List<InteractiveTriggerType> list, InteractiveTriggerType match)
        {
            foreach (InteractiveTriggerType i in list)
            {
                if (i == match)
                {
                    return true;
                }
            }

            return false;
        }

        public InteractiveObjectBehavior interactive;
        public Collider collider;
        public string[] messages;
        public int index;
        public string command;
        public string action;
        public string[] actionTokens;

        internal string key;

        public bool hostOnlyControl;
        public GameObject applyActionTo;

        public InteractiveObjectActionEvent InteractiveObjectEventHandler;

        // Quick way to supply info for ReplaceObjectsCommand, rather than
        // always transmitting big area-replacement strings in commands.
        // It's only a string of state index names into a string array.
        internal ReplaceObjectCannedAnimation cannedAnimation;

        internal string extraAction;


        // Grouping objects will store in group-index pairs to treat them as one interactive object.
        public static Dictionary<long, Dictionary<long, long>> groups = new Dictionary<long, Dictionary<long, long>>();
        public long groupId = -1;

        public class ReplaceObjectCannedAnimation
        {
            public string[] stateStrings;
            public SoundManager.ClipChoice clip;
            public bool allowClip = true;
        }

        public enum InteractiveTriggerTypeEnum
        {
            RayIntersectPlusActionToExecute,
            RayIntersectPlusActionToPickup,
            HandTouchesColliderToPickup,
            HandTouchesColliderToExecute,
            HeadTouchesColliderToExecute,
            HandTouchesColliderPlusActionToExecute,
            HandTouchesColliderPlusDragging,
        };

        public class InteractiveTriggerType
        {
            public InteractiveTriggerTypeEnum type;
            internal uint statesMask = 0xFFFFFFFF;       // States where the interaction type is allowed, corresponding to state indices.
        };

        public bool allowHover = true;
        public bool rightClicked = true;

        private Dictionary<InteractiveTriggerTypeEnum, InteractiveTriggerType> triggerTypes = new Dictionary<InteractiveTriggerTypeEnum, InteractiveTriggerType>();

        /// <summary>
        /// Builds one state per '|'-separated message, e.g. "Closed|Open" gives states 0 and 1. A
        /// null string gives no states. Adds an AudioSource and an InteractiveObjectBehavior when
        /// missing, so the behavior link is always set.
        /// </summary>
        public InteractiveObject(int index, GameObject withInteractive, Collider collider, string messagesPerState, string action = null, string[] tokens = null)
        {
            this.interactive = withInteractive.GetComponent<InteractiveObjectBehavior>();
            this.collider = collider;
            this.messages = (messagesPerState == null) ? null : (messagesPerState.Split('|'));
            this.index = index;
            this.action = action;
            this.actionTokens = tokens;

            if (withInteractive.GetComponent<AudioSource>() == null)
            {
                withInteractive.AddComponent<AudioSource>();
            }

            if (interactive == null)
            {
                this.interactive = withInteractive.AddComponent<InteractiveObjectBehavior>();
            }

            // Back-link that copy() moves to the new behavior when the object is cloned.
            this.interactive.interactiveObject = this;
        }

        internal void applyTo(GameObject applyTo)
        {
            this.applyActionTo = applyTo;
        }

        internal string getMessage()
        {
            if (messages == null)
            {
                // Return empty string if there are no messages (states).
                // The bar will stay hidden because there will be nothing to show.
                return "";
            }

            // Wraps out-of-range indices, e.g. state 4 with three messages shows messages[1].
            int messageIndex = interactive.stateIndex % messages.Length;
            return messages[messageIndex];
        }

        internal void advanceState()
        {
            int newStateIndex = this.interactive.stateIndex;

            if (this.messages != null)
            {
                // Cycles through the states, e.g. 2 goes to 0 with three messages. Without
                // messages, the state is set to its current value.
                newStateIndex = (newStateIndex + 1) % this.messages.Length;
            }

            this.interactive.setState(newStateIndex);
        }

        internal bool interactionTypeAllowed(InteractiveTriggerTypeEnum type)
        {
            int stateIndex = this.interactive.stateIndex;
            InteractiveTriggerType triggerType;
            if (triggerTypes.ContainsKey(type))
            {
                triggerType = triggerTypes[type];
                // Bit n of the mask allows state n, e.g. mask 5 (binary 101) allows states 0 and
                // 2.
                return (triggerType.statesMask & (((uint)1) << stateIndex)) != 0;
            }

            // Not found.  Trigger type not allowed.
            return false;
        }

        /// <summary>
        /// Parses '|'-separated entries, each a type name optionally followed by comma-separated
        /// state indices. For example, "ray|touch,1,3" allows ray in every state and touch only in
        /// states 1 and 3. Returns true if any entry named a known type. A non-numeric state index
        /// makes int.Parse throw.
        /// </summary>
        internal bool addInteractionTriggerTypes(string interactionTypes)
        {
            bool added = false;
            foreach (string pair in interactionTypes.Split('|'))
            {
                string[] tokens = pair.Split(',');
                // Split always yields at least one token, so the else branch always has a state
                // list.
                if (tokens.Length == 1)
                {
                    // Not specific to subset of states.  
                    string typeString = tokens[0];
                    bool r = this.addInteractionTypeByString(typeString);
                    added |= r;
                }
                else
                {
                    // Specific to given range of states (typically just one state).
                    if (tokens.Length > 1)
                    {
                        string typeString = tokens[0];
                        uint statesMask = 0U;
                        for (int i = 1; i < tokens.Length; ++i)
                        {
                            int stateIndex = int.Parse(tokens[i]);
                            // For example, "touch,1,3" builds 2 | 8 = 10.
                            statesMask |= (uint)(1 << stateIndex);
                        }
                        bool r = this.addInteractionTypeByString(typeString, statesMask);
                        added |= r;
                    }
                }
            }

            return added;
        }

        /// <summary>
        /// Names match exactly and case-sensitively. An unknown name adds nothing and returns
        /// false.
        /// </summary>
        private bool addInteractionTypeByString(string typeString, uint statesMask = 0xFFFFFFFF)
        {
            bool added = false;
            if (typeString.Equals("ray"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute, statesMask);
                added = true;
            }
            else if (typeString.Equals("rayPickup"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.RayIntersectPlusActionToPickup, statesMask);
                added = true;
            }
            else if (typeString.Equals("touch"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.HandTouchesColliderToExecute, statesMask);
                added = true;
            }
            else if (typeString.Equals("touchAndAction"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.HandTouchesColliderPlusActionToExecute, statesMask);
                // On WindowsHMD or mobile AR, ray execution is allowed too, always with the
                // all-states mask rather than statesMask.
                if (ClientChooser.GetClientType () == ClientChooser.ClientType.WMR || ClientChooser.isWindowedARClient()) {
                    this.addInteractionTriggerType (InteractiveTriggerTypeEnum.RayIntersectPlusActionToExecute); // Allow for ray touch too.
                }
                added = true;
            }
            else if (typeString.Equals("touchPickup"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.HandTouchesColliderToPickup, statesMask);
                if (ClientChooser.GetClientType() == ClientChooser.ClientType.WMR || ClientChooser.isWindowedARClient())
                {
                    // As with touchAndAction, the added ray pickup ignores statesMask.
                    this.addInteractionTriggerType(InteractiveTriggerTypeEnum.RayIntersectPlusActionToPickup); // Allow for ray touch too on mobile AR.
                }
                added = true;
            }
            else if (typeString.Equals("drag"))
            {
                this.addInteractionTriggerType(InteractiveTriggerTypeEnum.HandTouchesColliderPlusDragging, statesMask);
                added = true;
            }

            return added;
        }

        /// <summary>
        /// Falls back to defaultType when the string is null, empty or names no known type.
        /// </summary>
        internal void addInteractionTriggerType(string interactionTypes, InteractiveTriggerTypeEnum defaultType, uint defaultStatesMask = 0xFFFFFFFF)
        {
            bool added = false;

            if (interactionTypes != null && interactionTypes.Length > 0)
            {
                added = this.addInteractionTriggerTypes(interactionTypes);
            }
            if (!added)
            {
                this.addInteractionTriggerType(defaultType, defaultStatesMask);
            }
        }

        /// <summary>
        /// A later call for the same type replaces its mask rather than merging it. For example,
        /// "touch,0|touch,1" leaves touch allowed only in state 1.
        /// </summary>
        internal void addInteractionTriggerType(InteractiveTriggerTypeEnum type, uint statesMask = 0xFFFFFFFF)
        {
            InteractiveTriggerType triggerType = new InteractiveTriggerType();
            triggerType.type = type;
            triggerType.statesMask = statesMask;

            // Update state mask if type triggerType is already in the dictionary.
            if (triggerTypes.ContainsKey(type))
            {
                triggerTypes.Remove(type);
            }
            triggerTypes.Add(type, triggerType);
        }

        /// <summary>
        /// Moving renderer objects to Ignore Raycast also stops colliders on those objects from
        /// taking rays. show() puts them on Default regardless of their earlier layer.
        /// </summary>
        internal void hide()
        {
            foreach (var r in this.interactive.GetComponentsInChildren<Renderer>())
            {
                r.enabled = false;
                r.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");
            }
        }

        internal void show()
        {
            foreach (var r in this.interactive.GetComponentsInChildren<Renderer>())
            {
                r.enabled = true;
                r.gameObject.layer = LayerMask.NameToLayer("Default");
            }
        }
    }

    public class InteractiveObjectBehavior : MonoBehaviour
    {
        /// <summary>
        /// Shared by all instances, so ids start at 1, rise with each Awake and are never handed
        /// out twice.
        /// </summary>
        private static int nextUniqueId = 1;

        public int stateIndex { get; private set; }
        
        public float interactionPendingTime = 0.0f;
        internal InteractiveObject interactiveObject;
        public int uniqueId;

        internal GameObject interactiveButton;
        internal InteractiveToken interactiveToken;
        private GameObject[] storage;

        private Vector3 lastCameraPosition = Vector3.zero;

        void Awake()
        {
            this.stateIndex = 0;

            // Add a unique id for this behavior object.
            this.uniqueId = InteractiveObjectBehavior.nextUniqueId++;

        }

        void Start()
        {
        }

        private float NearCameraConsiderTime = 0F;
        /// <summary>
        /// The marker turns on under 10 units and off over 12. A camera hovering between the two
        /// keeps the current state instead of flickering.
        /// </summary>
        internal const float INTERACTIVE_ZONE_ENTER_DISTANCE = 10F;
        internal const float INTERACTIVE_ZONE_LEAVE_DISTANCE = 12F;

        void Update()
        {
            // When the object first is instantiated, set up the interactive canvas for it.
            if (this.interactiveButton == null)
            {
                // Create a token underneath the interactive tokens root object, so that it is tracked
                // for mobile AR.
                GameObject tokenCountainer = EntityManager.Instance.getIceInteractiveTokensRootObject();
                // Created on the first Update, so the entity and interaction managers must exist
                // by then. A behavior that got a button through copy() skips this.
                this.interactiveButton = GameObject.Instantiate(UserInteractionManager.Instance.InteractiveButtonObjectPrefab, tokenCountainer.transform);

                // Hide the token from thumbnails and reflections.
                foreach (Renderer r in this.interactiveButton.GetComponentsInChildren<Renderer>())
                {
                    r.gameObject.layer = LayerMask.NameToLayer("HideFromThumbnailsAndReflections");
                }

                // Set up shortcut to the InteractiveToken behavior.
                this.interactiveToken = this.interactiveButton.GetComponentInChildren<InteractiveToken>();
                this.interactiveToken.iob = this;

            }

            // Covers a button taken over by copy() from a source whose token was still null.
            if (this.interactiveToken == null)
            {
                this.interactiveToken = this.interactiveButton.GetComponentInChildren<InteractiveToken>();
            }

            // Tell the token whether the camera is near the interactive object.
            // Check once a second, after at least a 1mm camera position change (to avoid constant updates).
            if (Time.time > this.NearCameraConsiderTime)
            {
                this.NearCameraConsiderTime = Time.time + 1.0F; // Say to check once a second.
                Vector3 cameraPosition = ClientChooser.getMainCamera().transform.position;
                // Only camera movement triggers a recheck. If the camera stays still, a moving
                // object's marker is not updated.
                if ((cameraPosition - this.lastCameraPosition).magnitude > 0.001f)
                {
                    this.lastCameraPosition = cameraPosition;

                    // Check distance from the interactive object's position and the main camera.
                    Vector3 diff = cameraPosition - transform.position;
                    if (this.interactiveToken.nearCamera)
                    {
                        // It's already on; only turn off if we've gone far away (exceeded the "leave" distance)
                        if (diff.magnitude > InteractiveObjectBehavior.INTERACTIVE_ZONE_LEAVE_DISTANCE)
                        {
                            this.interactiveToken.nearCamera = false;
                        }
                    }
                    else
                    {
                        // It's off; only turn on if we've come close in (have entered the interactive zone)
                        if (diff.magnitude < InteractiveObjectBehavior.INTERACTIVE_ZONE_ENTER_DISTANCE)
                        {
                            this.interactiveToken.nearCamera = true;
                        }
                    }
                }
            }
        }

        public virtual bool shouldShowText()
        {
            return true;
        }

        /// <summary>
        /// No range check here; getMessage() and advanceState() wrap the index by the message
        /// count.
        /// </summary>
        public void setState(int value)
        {
            this.stateIndex = value;
        }

        /// <summary>
        /// Moves the InteractiveObject, claimed storage, button and token to this behavior and
        /// points their back-links here. The source keeps its own references. The storage array is
        /// copied, but its GameObjects are shared.
        /// </summary>
        internal void copy(InteractiveObjectBehavior source)
        {
            this.stateIndex = source.stateIndex;
            this.interactiveObject = source.interactiveObject;
            this.interactiveObject.interactive = this; //set the action behavior

            if (source.storage != null)
            {
                GameObject[] cpy = new GameObject[source.storage.Length];
                for (int i = 0; i < source.storage.Length; i++)
                {
                    cpy[i] = source.storage[i];
                }
                this.storage = cpy;
            }

            // These are basically startup logic stuff.
            this.interactiveButton = source.interactiveButton;
            this.interactiveToken = source.interactiveToken;
            if (this.interactiveToken != null)
            {
                this.interactiveToken.iob = this;
            }
        }

        // CLAIM OBJECTS: for the millwork drawer animation case.
        // Claims objects out of the millwork object into a separate storage 
        // to preserve them, so they will not be copied over and
        // lost when the millwork object is copied in copy().
        internal void claimObjectsBeforeClear(long entityID)
        {
            // Trail of progress, logged if something goes wrong.
            string where = "Entity [" + entityID + "]";
            // Only for the drawer command. Takes the children of the first child whose name
            // contains "Mesh 0", hides them, removes their outlines and unparents them. A null
            // command or a child without a MeshRenderer throws, and the progress trail is logged
            // before rethrowing.
            try
            {
                if (this.interactiveObject.command.Equals("ANIMATE MILLWORK DRAWER"))
                {
                    where += ", a";
                    for (int i = 0; i < this.transform.childCount; ++i)
                    {
                        where += ", b " + i;
                        Transform debugGroup = this.transform.GetChild(i);
                        if (debugGroup.name.Contains("Mesh 0"))
                        {
                            where += ", c " + i;
                            // Move all children off, to be set back later by restoreClaimedObjects().
                            this.storage = new GameObject[debugGroup.transform.childCount];
                            for (int j = 0; j < debugGroup.transform.childCount; ++j)
                            {
                                where += ", d " + j;
                                Transform tosave = debugGroup.transform.GetChild(j);
                                this.storage[j] = tosave.gameObject;
                                this.storage[j].GetComponent<MeshRenderer>().enabled = false;
                                cakeslice.Outline of = this.storage[j].GetComponent<cakeslice.Outline>();
                                if (of != null)
                                {
                                    GameObject.Destroy(of);
                                }
                            }
                            // Unparenting inside the first loop would shift child indices and skip
                            // every other child, so it runs as a second pass.
                            for (int j = 0; j < this.storage.Length; ++j)
                            {
                                // With worldPositionStays false, local position, rotation and
                                // scale are kept, so restoring with the same flag puts each part
                                // back as it was.
                                this.storage[j].transform.SetParent(null, false);
                            }
                            where += ", e " + i;
                            break;
                        }
                    }
                }
            }
            catch (System.Exception except)
            {
                Debug.Log("In a state where drawer interactive behavior is showing a crash.");
                Debug.Log(where);
                throw except;
            }
        }

        // RESTORE CLAIMED OBJECTS: for the millwork drawer animation case.
        // See claimObjectsBeforeClear.
        internal void restoreClaimedObjects()
        {
            // A destroyed GameObject compares equal to null here. If none is destroyed, the parts
            // return under the first "Mesh 0" child and storage is cleared; if no such child
            // exists, storage is kept. Otherwise the survivors are destroyed and storage stays
            // set.
            if (this.storage != null)
            {
                // The millwork animation may have been cloned recently, destroying
                // the objects originally claimed.  If so, destroy the rest.
                bool anyNull = false;
                for (int i = 0; i < this.storage.Length; ++i)
                {
                    if (this.storage[i] == null) anyNull = true;
                }
                if (!anyNull)
                {
                    if (this.interactiveObject.command.Equals("ANIMATE MILLWORK DRAWER"))
                    {

                        // Restore the claimed children back into the hierarchy.
                        for (int i = 0; i < this.transform.childCount; ++i)
                        {
                            Transform debugGroup = this.transform.GetChild(i);
                            if (debugGroup.name.Contains("Mesh 0"))
                            {
                                // We found where they should go.
                                for (int j = 0; j < this.storage.Length; ++j)
                                {
                                    this.storage[j].transform.SetParent(debugGroup, false);
                                    this.storage[j].GetComponent<MeshRenderer>().enabled = true;
                                }
                                this.storage = null;
                                break;
                            }
                        }
                    }
                }
                else for (int i = 0; i < this.storage.Length; ++i)
                    {
                        if (this.storage[i] != null) GameObject.Destroy(this.storage[i]);
                    }
            }
        }

        internal void resetToken()
        {
            if (this.interactiveToken != null) this.interactiveToken.reset();
        }
    }
}
