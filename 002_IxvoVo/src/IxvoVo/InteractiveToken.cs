/*
 * Drives a small marker that floats in front of an interactive object (iob) and fades, pulses and
 * grows as the camera and mouse come near it. Each frame Update does three things in order. It
 * places the marker between the camera and the object. It runs the animation that setState asked
 * for through trigger flags. It then turns the nearCamera and nearMouse flags into transition
 * actions. Animations time themselves from timeStateChanged, and the shrink animation holds off
 * further state changes through ignoreStateChangeUntil. Static fields are shared by all tokens: an
 * id counter, a once-per-frame camera position, and a lock around the single click-to-interact
 * highlight object.
 */
using UnityEngine;
using IxvoVo;

namespace IxvoVo {
    public class InteractiveToken : MonoBehaviour{

        /// <summary>
        /// AppearingNearCamera, VisibleNearMouse and VisibleWaiting count as visible in IsVisible.
        /// The two hidden states differ only in whether the camera is within range. Start is left
        /// on the first call to setState.
        /// </summary>
        public enum InteractiveTokenState{
            // If the user moves away from this object, or walks out of range of it,
            // is faded out and must be faded back in before it can be interacted with.
            // After it is in this state, the highlight should be removed.
			Start,
			HiddenFarFromCamera,
			AppearingNearCamera,
            VisibleNearMouse,
            VisibleWaiting,
            HiddenNearCamera
        };


        /// <summary>
        /// Actions passed to setState. Interacted applies from every state. MoveToNextState
        /// advances Start, AppearingNearCamera and VisibleNearMouse.
        /// </summary>
        public enum InteractiveTokenTransitionAction{
            CameraMovesInToThreshold,
            CameraMovesOutOfThreshold,

            MouseMovesIn,
            MouseMovesOut,

            TimeElapsed,
            MoveToNextState,

            Interacted
        };

        /// <summary>
        /// The animation being played; it is chosen from the trigger flags in
        /// calculateCurrentAnimation.
        /// </summary>
        public enum AnimatingType{
            None,
            AppearingNearCamera,
            Disappearing,
            Scaling,
            Shrinking
        }

        /// <summary>
        /// Width and height of the token, with the local y axis as its thin depth. Scaling grows
        /// the token from 0.04 to 0.06, and Shrinking brings it back.
        /// </summary>
        private const float TOKEN_SCALE = 0.04f;
		private const float TOKEN_SCALE_LARGE = 0.06f;
        private const float TOKEN_DEPTH_SCALE = 0.004f;

        public int uniqueId;

        /// <summary>
        /// Set by setState and cleared once a frame by getTriggeredAnimationType. If several are
        /// set in the same frame, the later check wins: shrink over scale over disappear over
        /// appear.
        /// </summary>
        bool triggerAppearNearCameraAnimation = false;
        bool triggerDisappear = false;
        bool triggerScale = false;
        bool triggerShrink = false;

        private AnimatingType currentAnim;
        /// <summary>
        /// Time.time of the last real state change; every animation measures its elapsed time from
        /// it.
        /// </summary>
        float timeStateChanged;
		/// <summary>
		/// How long a visible token lingers before it hides: 3 s on desktop, and 0.1 s once Awake
		/// detects an HMD.
		/// </summary>
		private float VISIBLE_WAITING_TIME = 3.0f;

        /// <summary>
        /// When the token last became visible. It is left unchanged when moving between
        /// VisibleWaiting and VisibleNearMouse, so the linger timeout counts from the first
        /// appearance.
        /// </summary>
        float timeSinceVisible;

        public InteractiveTokenState tokenState;

        public InteractiveObjectBehavior iob;

        private Vector3 locationCenter = Vector3.zero;

        private Bounds bounds;
        private bool boundsInitialized = false;
		private Vector3 lastCamPos = Vector3.zero;
		/// <summary>
		/// Sentinel position that no parent will match, so the first billboardToken call computes
		/// the bounds; reset restores it.
		/// </summary>
		private Vector3 lastBoundsPosition = new Vector3 (-999.0f, -999.0f, -999.0f);
		private static int nextUniqueId = 1;

        private float startTransition = 0.0f;

        public MeshRenderer Material;
        public MeshRenderer Material2;

        /// <summary>
        /// Material instances of the two renderers; the second always gets half the first one's
        /// alpha.
        /// </summary>
        internal Material[] _material = null;


        public Canvas TextUI;

        /// <summary>
        /// Cache key for origin, so the camera position is read once per frame and shared by all
        /// tokens.
        /// </summary>
        private static int currentFrame = 0;
        /// <summary>
        /// Only read in this class; switchStateBasedOnProximityConditions converts them into
        /// transition actions.
        /// </summary>
        public bool nearMouse;
		public bool nearCamera;
		/// <summary>
		/// Guards the one click-to-interact UI object shared by every token.
		/// </summary>
		private static object hlLock = new object();

		private static InteractiveToken highlightedToken = null;

		private Collider[] colliders;
		/// <summary>
		/// Colliders of iob are fetched again at most once every 10 s.
		/// </summary>
		private float nextColliderCheck;
		/// <summary>
		/// Until this time, Update skips proximity-driven state changes.
		/// </summary>
		private float ignoreStateChangeUntil;
		internal float checkMouseTime;
		private static Vector3 origin;


        void Awake(){
			this.uniqueId = nextUniqueId;
			nextUniqueId ++;
			if(ClientChooser.isHMD(false))
				VISIBLE_WAITING_TIME = 0.1f;
        }
		/// <summary>
		/// Computes the next state from the current state and the action. Start moves to
		/// HiddenFarFromCamera on any action, so the Start method's MoveToNextState makes a new
		/// token fade out first. Pairs that are not listed leave the state unchanged.
		/// </summary>
		public void setState(InteractiveTokenTransitionAction action)
		{
			InteractiveTokenState originalState = tokenState;

			if(action == InteractiveTokenTransitionAction.Interacted)
			{
				tokenState = InteractiveTokenState.HiddenNearCamera;
				triggerDisappear = true;
			}
			else
			{
			switch(tokenState)
			{
				case InteractiveTokenState.Start:
					tokenState = InteractiveTokenState.HiddenFarFromCamera;
					triggerDisappear = true;
					break;

				case InteractiveTokenState.HiddenFarFromCamera:
					switch(action)
					{
						case InteractiveTokenTransitionAction.CameraMovesInToThreshold:
							tokenState = InteractiveTokenState.AppearingNearCamera;
							triggerAppearNearCameraAnimation = true;
							break;
					}
					break;

				case InteractiveTokenState.AppearingNearCamera:
					switch(action)
					{
						case InteractiveTokenTransitionAction.CameraMovesOutOfThreshold:
							tokenState = InteractiveTokenState.HiddenFarFromCamera;
							triggerDisappear = true;
							break;

						case InteractiveTokenTransitionAction.MouseMovesIn:
							tokenState = InteractiveTokenState.VisibleNearMouse;
							triggerScale = true;
							break;

						case InteractiveTokenTransitionAction.MoveToNextState:
							tokenState = InteractiveTokenState.VisibleWaiting;
							break;
					}
					break;

				case InteractiveTokenState.VisibleNearMouse:
					switch(action)
					{
						case InteractiveTokenTransitionAction.CameraMovesOutOfThreshold:
							tokenState = InteractiveTokenState.HiddenFarFromCamera;
							triggerDisappear = true;
							break;

						case InteractiveTokenTransitionAction.MouseMovesOut:
							tokenState = InteractiveTokenState.VisibleWaiting;
							triggerShrink = true;
							break;

						case InteractiveTokenTransitionAction.MoveToNextState:
							tokenState = InteractiveTokenState.VisibleWaiting;
							break;
					}
					break;

				case InteractiveTokenState.VisibleWaiting:
					switch(action)
					{
						case InteractiveTokenTransitionAction.CameraMovesOutOfThreshold:
							tokenState = InteractiveTokenState.HiddenFarFromCamera;
							triggerDisappear = true;
							break;

						case InteractiveTokenTransitionAction.MouseMovesIn:
							tokenState = InteractiveTokenState.VisibleNearMouse;
							triggerScale = true;
							break;

						case InteractiveTokenTransitionAction.MouseMovesOut:
							tokenState = InteractiveTokenState.HiddenNearCamera;
							triggerDisappear = true;
							break;
					}
					break;

				case InteractiveTokenState.HiddenNearCamera:
					switch(action)
					{
						case InteractiveTokenTransitionAction.CameraMovesOutOfThreshold:
							tokenState = InteractiveTokenState.HiddenFarFromCamera;
							break;
						
						case InteractiveTokenTransitionAction.MouseMovesIn:
							tokenState = InteractiveTokenState.VisibleNearMouse;
							triggerScale = true;
							break;
					}
					break;
			}
			}

			// The visible timer restarts only when the token becomes visible from outside the
			// VisibleWaiting/VisibleNearMouse pair. Going from AppearingNearCamera to
			// VisibleWaiting resets it, while going from VisibleWaiting to VisibleNearMouse keeps
			// it.
			if(tokenState != originalState) {
				timeStateChanged = Time.time;
				if ((tokenState == InteractiveTokenState.VisibleWaiting && originalState != InteractiveTokenState.VisibleNearMouse) ||
					(tokenState == InteractiveTokenState.VisibleNearMouse && originalState != InteractiveTokenState.VisibleWaiting))
					timeSinceVisible = Time.time;
			}
		}

		internal bool IsVisible
		{
			get
			{
			return tokenState == InteractiveTokenState.AppearingNearCamera || 
					tokenState == InteractiveTokenState.VisibleNearMouse || 
					tokenState == InteractiveTokenState.VisibleWaiting;
			}
		}

        // Use this for initialization
        void Start (){
            // Materials must exist before the first setState triggers the fade-out animation.
            initializeMaterial();

            setState(InteractiveTokenTransitionAction.MoveToNextState);
        }

		/// <summary>
		/// Forces billboardToken to recompute the bounds, since the parent position can no longer
		/// equal the sentinel.
		/// </summary>
		internal void reset()
		{
			lastBoundsPosition = new Vector3(-999, -999, -999);
		}

		void Update () {
			if(IxvoVo.Settings.AllowInteractivity) {
				if(iob == null)
				{
					// With its object gone, the whole parent container is removed and the rest of
					// this frame is skipped.
					Destroy(transform.parent.gameObject);
					return;
				}
				switch(tokenState)
				{
				case InteractiveTokenState.AppearingNearCamera:
				case InteractiveTokenState.VisibleNearMouse:
				case InteractiveTokenState.VisibleWaiting:
					billboardToken();
					break;
				// Hidden tokens still follow the object while an animation runs, so a fade-out
				// stays in place.
				default:
					if (currentAnim != AnimatingType.None)
						billboardToken();
					break;
				}	
			}
			// Animations are processed even with interactivity off, but animateCurrentAnimation
			// then advances only Disappearing.
			calculateCurrentAnimation();
			animateCurrentAnimation();

			// The ignoreStateChangeUntil ensures that a token cannot transition states until 
			// a certain amount of time has passed.  This helps to ensure that a user can click 
			// the interactive object if a token is floating in front of it.
			if (Time.time > ignoreStateChangeUntil && IxvoVo.Settings.AllowInteractivity) // don't do any state changes if interactivity is off
				switchStateBasedOnProximityConditions();
		}

		/// <summary>
		/// For example, on desktop a token that became visible at t=10 while the camera left at
		/// t=11 hides on the first frame after t=13. If the camera stays in range but the mouse
		/// stays away, the same timeout sends it to HiddenNearCamera.
		/// </summary>
		private void switchStateBasedOnProximityConditions()
		{
			switch (this.tokenState) {
			case InteractiveTokenState.AppearingNearCamera:
				if(!nearCamera)
					setState(InteractiveTokenTransitionAction.CameraMovesOutOfThreshold);
				else if (nearMouse) 
					setState(InteractiveTokenTransitionAction.MouseMovesIn);
				break;

			case InteractiveTokenState.VisibleWaiting:
				if(!nearCamera) {
					if (Time.time > timeSinceVisible + VISIBLE_WAITING_TIME)
						setState(InteractiveTokenTransitionAction.CameraMovesOutOfThreshold);
				}
				else if (nearMouse) 
					setState(InteractiveTokenTransitionAction.MouseMovesIn);
				else if (Time.time > timeSinceVisible + VISIBLE_WAITING_TIME) 
					setState(InteractiveTokenTransitionAction.MouseMovesOut);
				break;

			// MouseMovesOut shrinks the token back to VisibleWaiting without restarting the timer.
			// If the timeout has already passed, the token hides as soon as the shrink releases
			// ignoreStateChangeUntil.
			case InteractiveTokenState.VisibleNearMouse:
				if(!nearCamera) {
					if (Time.time > timeSinceVisible + VISIBLE_WAITING_TIME)
						setState(InteractiveTokenTransitionAction.CameraMovesOutOfThreshold);
				}
				else if (!nearMouse)
					setState(InteractiveTokenTransitionAction.MouseMovesOut);
				break;

			case InteractiveTokenState.HiddenFarFromCamera:
				if(nearCamera)
					setState(InteractiveTokenTransitionAction.CameraMovesInToThreshold);
				break;

			case InteractiveTokenState.HiddenNearCamera:
				if(!nearCamera)
					setState(InteractiveTokenTransitionAction.CameraMovesOutOfThreshold);
				else if (nearMouse)
					setState(InteractiveTokenTransitionAction.MouseMovesIn);
				break;
			}
		}

        void animateCurrentAnimation(){
			if (!IxvoVo.Settings.AllowInteractivity && currentAnim != AnimatingType.Disappearing)
				return;
            switch (currentAnim)
            {
                case AnimatingType.None:
                    break;

                case AnimatingType.AppearingNearCamera:
                    animateAppearing();
                    break;

                case AnimatingType.Disappearing:
                    animateDisappearing();
                    break;

                case AnimatingType.Scaling:
                    animateScaling();
                    break;

                case AnimatingType.Shrinking:
                    animateShrinking();
                    break;
            }


        }

		/// <summary>
		/// Before switching, the old animation is snapped to its end state by its finish method, so
		/// an interrupted fade or scale never leaves partial values behind.
		/// </summary>
		void calculateCurrentAnimation(){
            AnimatingType newAnimationType = getTriggeredAnimationType(currentAnim);
            if(newAnimationType != currentAnim){
                switch(currentAnim){
                    case AnimatingType.AppearingNearCamera:
                        finishAppearing();
                        break;
                    case AnimatingType.Disappearing:
                        finishDisappearing();
                        break;
                    case AnimatingType.Scaling:
                        finishScaling();
                        break;
                    case AnimatingType.Shrinking:
                        finishShrinking();
                        break;
                    case AnimatingType.None:
                        break;
                }
                currentAnim = newAnimationType;
            }
        }

        /// <summary>
        /// Returns the passed type unchanged when no flag is set, so the running animation
        /// continues.
        /// </summary>
        AnimatingType getTriggeredAnimationType(AnimatingType newAnimType){

            if(triggerAppearNearCameraAnimation){
                triggerAppearNearCameraAnimation = false;
                newAnimType = AnimatingType.AppearingNearCamera;
            }

            if(triggerDisappear){
                triggerDisappear = false;
                newAnimType = AnimatingType.Disappearing;
            }

            if(triggerScale){
                triggerScale = false;
                newAnimType = AnimatingType.Scaling;
            }

            if(triggerShrink){
                triggerShrink = false;
                newAnimType = AnimatingType.Shrinking;
            }            

            return newAnimType;
        }


        /// <summary>
        /// Linear interpolation from 0.06 to 0.04 over 0.3 s; at 0.15 s the scale is 0.05. Pushing
        /// ignoreStateChangeUntil to the end of the shrink blocks state changes until it completes.
        /// </summary>
        void animateShrinking(){
            float time = Time.time - timeStateChanged;
            if( time < 0.3f ){
                float percent = time / 0.3f;
                float scale = TOKEN_SCALE * percent + TOKEN_SCALE_LARGE * (1.0f-percent);
                transform.localScale = new Vector3(scale, TOKEN_DEPTH_SCALE, scale);
				ignoreStateChangeUntil = Time.time + (0.3f - time);
            }
            else{
                finishShrinking();
                currentAnim = AnimatingType.None;
            }
        }

        void finishShrinking(){
			ignoreStateChangeUntil = Time.time;
            transform.localScale = new Vector3(TOKEN_SCALE, TOKEN_DEPTH_SCALE, TOKEN_SCALE);
        }

        /// <summary>
        /// Grows from 0.04 to 0.06 over 0.3 s, and fades in at the same time when the token starts
        /// out not fully opaque, such as when it comes from HiddenNearCamera.
        /// </summary>
        void animateScaling(){
            float time = Time.time - timeStateChanged;
            if( time < 0.3f ){
                float percent = time / 0.3f;

                float scale = TOKEN_SCALE * (1.0f-percent) + TOKEN_SCALE_LARGE * percent;
                transform.localScale = new Vector3(scale, TOKEN_DEPTH_SCALE, scale);

                if(!isMaterialFullOpacity())
                    setMaterialPercent(percent);
            }else{
                finishScaling();
                currentAnim = AnimatingType.None;
            }
        }

        void initializeMaterial () {             
            if( _material == null ){
                _material = new Material[2];
                _material[0] = Material.material;

                _material[1] = Material2.material;
            }
        }


        /// <summary>
        /// Only the first material's alpha is checked, and it must equal exactly 1.
        /// </summary>
        bool isMaterialFullOpacity () {
            initializeMaterial();
            if( _material != null ) {
                Color c = _material[0].GetColor("_Color");
                return c.a == 1.0f;
            }
            return false;
        }

        void setMaterialFullOpacity () {
            setMaterialPercent(1.0f);
        }

        void setMaterialFullTransparent () {
            setMaterialPercent(0.0f);
        }

        /// <summary>
        /// A percent of 0.4 gives alpha 0.4 on the first material and 0.2 on the second, through
        /// the shader's "_Color" property.
        /// </summary>
        void setMaterialPercent (float percent) {
            if( _material != null ) {
                Color c = _material[0].GetColor("_Color");
                c.a = percent;
                _material[0].SetColor("_Color", c);

                c = _material[1].GetColor("_Color");
                c.a = percent * 0.5f;
                _material[1].SetColor("_Color", c);
            }
        }

        void finishScaling(){
			transform.localScale = new Vector3(TOKEN_SCALE_LARGE, TOKEN_DEPTH_SCALE, TOKEN_SCALE_LARGE);
            if(!isMaterialFullOpacity())
                setMaterialFullOpacity();
        }

        /// <summary>
        /// Fades in over the first 0.25 s while the scale pulses. Because percent is time/maxT, the
        /// sine argument reduces to 2π·time, giving one pulse per second between 0.5 and 1.5 times
        /// TOKEN_SCALE. That is five pulses on desktop and one on an HMD, after which
        /// MoveToNextState moves the token to VisibleWaiting.
        /// </summary>
        void animateAppearing(){
            float time = Time.time - timeStateChanged;
			float maxT = 5.0f;
			if(ClientChooser.isHMD(false))
				maxT = 1.0f;	// oscillate faster in VR
            if( time < maxT ){
                if( time < 0.25f ){
                    float fadePercent = time / 0.25f;
                    setMaterialPercent(fadePercent);
                }else{
                    setMaterialFullOpacity();
                }
                float percent = time / maxT;

                float scale = ( Mathf.Sin( Mathf.PI * maxT * 2.0f * percent ) * 0.5f + 1.0f );
				transform.localScale = new Vector3(scale*TOKEN_SCALE, TOKEN_DEPTH_SCALE, scale*TOKEN_SCALE);
            }else{
                finishAppearing();
                currentAnim = AnimatingType.None;
                setState(InteractiveTokenTransitionAction.MoveToNextState);
            }
        }

        void finishAppearing(){
            transform.localScale = new Vector3(TOKEN_SCALE,TOKEN_DEPTH_SCALE,TOKEN_SCALE);
            setMaterialFullOpacity();
        }

        /// <summary>
        /// Alpha falls linearly from 1 to 0 over 2 s on desktop or 1 s on an HMD; at 0.5 s on
        /// desktop it is 0.75.
        /// </summary>
        void animateDisappearing(){
            float time = Time.time - timeStateChanged;
			float maxT = 2.0f;
			if(ClientChooser.isHMD(false))
				maxT = 1.0f;	// oscillate faster in VR
            if( time < maxT ){
                float percent = 1.0f - time / maxT;
                setMaterialPercent(percent);
                setState(InteractiveTokenTransitionAction.MoveToNextState);
            }else{
                finishDisappearing();
                currentAnim = AnimatingType.None;
            }
        }

        void finishDisappearing(){
			transform.localScale = new Vector3(TOKEN_SCALE, TOKEN_DEPTH_SCALE, TOKEN_SCALE);
            setMaterialFullTransparent();
        }

        /// <summary>
        /// Keeps the parent on iob and places the token 0.2 units in front of the combined collider
        /// bounds, on the line from the camera to the bounds center. For example, a bounds face 5
        /// units away puts the token 4.8 units from the camera. Bounds are rebuilt only when the
        /// parent moves. Placement reruns only when the camera moves more than 0.01 units or the
        /// bounds were rebuilt.
        /// </summary>
        private void billboardToken() {
			if(iob == null)
			{
				return;
			}
            Transform tParent = transform.parent;
            Transform iob_transform = iob.gameObject.transform;

            tParent.position = iob_transform.position;
            tParent.rotation = iob_transform.rotation;

            // the token rotation is in the InteractiveToken.cs so we don't need
            // to rotate the parent container to face us

            if(Time.time > nextColliderCheck)
            {
                colliders = iob.gameObject.GetComponentsInChildren<Collider>();
				nextColliderCheck = Time.time + 10.0f;
            }

			if (colliders != null) {
				
				bool locationChanged = false;
				if (tParent.position != lastBoundsPosition)
					boundsInitialized = false;

				if (!boundsInitialized) {
					locationChanged = true;
					boundsInitialized = true;

					locationCenter = Vector3.zero;
					// Without colliders, a box with half-size TOKEN_SCALE is placed around the
					// parent position.
					if (colliders.Length == 0) {
						// make up some bounds...
						locationCenter = tParent.TransformPoint (locationCenter);
						bounds.center = locationCenter;
						bounds.extents = new Vector3 (TOKEN_SCALE, TOKEN_SCALE, TOKEN_SCALE);
					} else {
						for (int i = 0; i < colliders.Length; i++) {
							if (i == 0)
								bounds = colliders [i].bounds;
							else
								bounds.Encapsulate (colliders [i].bounds);
						}

						locationCenter = bounds.center;
					}

					lastBoundsPosition = tParent.position;
				}

				if (Time.frameCount != currentFrame) {
					currentFrame = Time.frameCount;
					origin = ClientChooser.getMainCamera().transform.position;
				}
				Vector3 diff = origin - lastCamPos;

	            if (diff.magnitude > 0.01f || locationChanged) {
					lastCamPos = origin;

					Vector3 dir = (locationCenter - origin).normalized;
					Ray ray = new Ray (origin, dir);

					float t;

					if (bounds.IntersectRay (ray, out t)) {
						Vector3 newPos = origin + dir * (t - 0.2f);
						transform.position = newPos; 

						// keep up vector toward sky
						var cross = Vector3.Cross(Vector3.up, -dir);
						var up = Vector3.Cross(-dir, cross);
						transform.rotation = Quaternion.LookRotation (up, -dir);
					}
				}
			}
        }
		
		/// <summary>
		/// Hides the token and blocks proximity transitions for the given duration, so it does not
		/// reappear at once.
		/// </summary>
		internal void interacted(float duration)
		{
			ignoreStateChangeUntil = Time.time + duration;
			setState(InteractiveTokenTransitionAction.Interacted);
		}

		/// <summary>
		/// Places the first child of the highlight's canvas at the screen point just above the
		/// token. The position is only set when the highlight is inactive, so the first caller
		/// keeps it until hideHighlights runs.
		/// </summary>
		internal void showHighlight() {
			lock (hlLock) {
				GameObject objHL = UserInteractionManager.Instance.getClickToInteractUIObject();
				if (!objHL.activeSelf) {
					RectTransform comp = objHL.transform.GetComponentInChildren<Canvas> ().transform.GetChild (0).gameObject.GetComponent<RectTransform> (); 
					Vector3 pt = ClientChooser.getMainCamera().GetComponent<Camera>().WorldToScreenPoint (transform.position + new Vector3 (0f, TOKEN_SCALE, 0f));
					comp.transform.position = pt;
					objHL.SetActive (true);
				}
			}
		}


		internal static void hideHighlights() {
			lock (hlLock) {
				GameObject objHL = UserInteractionManager.Instance.getClickToInteractUIObject();
				if (objHL.activeSelf) {
					objHL.SetActive (false);
				}
			}
		}
    }

}
