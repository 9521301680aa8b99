/*
 * Runs the gesture calibration flow as a singleton. A GestureCalibrationState value records the
 * current step, and SetState shows the matching tutorial text and sprite on HoloLens through
 * HMDUIManager. ChooseMarker or CalibrateWithNoMarker starts the flow: on HoloLens it enters the
 * first ray step, otherwise it raises the controller flag in HandControllerInput. Rays are placed
 * in front of the main camera and kept until CleanupAndFinish destroys them, along with the cursor
 * and cube, and puts the UI into the running state. Geometry helpers find the closest points
 * between two lines and a line-plane intersection, and switchCameraToAdvanced nests the camera
 * under the marker and origin objects.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
	public class CalibrationManager : MonoBehaviour
	{
		public static CalibrationManager Instance;
		/// <summary>
		/// array of sprites used to direct the user towards where rays should be placed to make a successful calibration
		/// indexed by Tutorial State
		/// </summary>
		public Sprite[] TutorialSprites;
		public GameObject CalibrationRayPrefab;
		public GameObject CalibrationCubePrefab;
		public GameObject CalibrationCursorPrefab;
	    public enum GestureCalibrationState {
	        ChoosingMarker,
	        PlacingFirstRay,
	        PlacingSecondRay,
	        PlacingThirdRay,
	        ChoosingRotation,
	        Done
	    };

		/// <summary>
		/// Indexed by the enum's integer value, one entry per state. The empty PlacingFirstRay
		/// entry is replaced in SetState by marker-dependent text.
		/// </summary>
		private string[] TutorialStrings = {
	        "Choose a calibration mode.  For Advanced, define anchors for each calibration marker in the list.  Otherwise, choose \"Simple\".",
	        "",
	        "Take a few steps, then look at the the desired point and click again.",
	        "Take a few steps, then look at the the desired point and click a third time.",
	        "Now look a few feet away, in the direction that should correspond to up/North/Y-Axis in ICE, and click.",
	        ""
	    };

		/// <summary>
		/// Distance along the camera's forward vector at which each ray is spawned.
		/// </summary>
		private static readonly float RAY_START_OFFSET = 1.25f;
		private static readonly string ROOT_ANCHOR_NAME = "IceRoot";

		private List<GameObject> rayInstances = new List<GameObject>();
		private Vector3 lastHit = Vector3.zero;
	    private GestureCalibrationState gestureCalibrationState;
        internal string chosenMarkerId;

	    private GameObject cubeInstance;
	    private GameObject cursorInstance;
	    private GameObject IntersectHelper;
	    private GameObject DistanceText;
        internal bool useMarker;

        private void Awake()
	    {
	        Instance = this;
	    }

	    // Use this for initialization
	    void Start()
	    {
            // Enters the marker-choice step at startup; SetState skips the sprite for this step.
            // The helper objects are looked up by scene name only when they are not already set.
            SetState(GestureCalibrationState.ChoosingMarker);
            ClientChooser.GetClientType();
            if (IntersectHelper == null)
                IntersectHelper = GameObject.Find("IntersectHelper");
            if (DistanceText == null)
                DistanceText = GameObject.Find("DistanceText");
        }

        // Update is called once per frame
        void Update()
	    {
			ClientChooser.getMainCamera();
		}

	    public GestureCalibrationState getGestureCalibrationState() {
	        return this.gestureCalibrationState;
	    }

	    public void restartCalibration() {
        }

	    public void switchCameraToAdvanced() {
	        // Builds the chain camera parent, published object, calibration marker, scape origin,
	        // with worldPositionStays false so each child keeps its local offsets. The published
	        // object is first reset to zero offset and identity rotation.
	        Transform camParentPublished = EntityManager.Instance.getCamCalibrateToWSAdvancedObject().transform;
            camParentPublished.localPosition = Vector3.zero;
            camParentPublished.localRotation = Quaternion.identity;
            ClientChooser.getCameraParentObjectForCalibration().transform.SetParent(camParentPublished, false);

            var camCalibrationMarkerObject = EntityManager.Instance.getCamCalibrationMarkerObject();
            camParentPublished.SetParent(camCalibrationMarkerObject.transform, false);
            var iceScapesOriginObject = ICEscapesManager.Instance.getIceScapesOriginObject();
            camCalibrationMarkerObject.transform.SetParent(iceScapesOriginObject.transform, false);
		}

        public void ChooseMarker(string markerId) {
            // The marker choice is stored before the state changes because SetState reads
            // useMarker to pick the first-ray text.
            chosenMarkerId = markerId;
            useMarker = true;
            var clientType = ClientChooser.GetClientType();
            if (clientType == ClientChooser.ClientType.HOLOLENS) {
                GoToFirstRayState();
            } else {
                HandControllerInput.startControllerCalibrationProcess = true;
            }
        }
        public void CalibrateWithNoMarker() {
            useMarker = false;
            var clientType = ClientChooser.GetClientType();
            if (clientType == ClientChooser.ClientType.HOLOLENS) {
                GoToFirstRayState();
            } else {
                HandControllerInput.startControllerCalibrationProcess = true;
            }
        }
        public void GoToFirstRayState()
	    {
	        if (CalibrationCursorPrefab != null) {
	            // Parented to the main camera so the cursor follows the view; CleanupAndFinish
	            // destroys it.
	            cursorInstance = GameObject.Instantiate(CalibrationCursorPrefab, ClientChooser.getMainCamera().transform);
            }

	        SetState(GestureCalibrationState.PlacingFirstRay);
	    }

	    private void PlaceCalibrationRay()
	    {
			var camTransform = ClientChooser.getMainCamera().transform;
	        var ray = GameObject.Instantiate(CalibrationRayPrefab);
	        ray.transform.parent = base.gameObject.transform; 
            // Example: a camera at (0, 1.6, 0) looking along +Z places the ray at (0, 1.6, 1.25)
            // with the camera's rotation.
            ray.transform.position = camTransform.position + (camTransform.forward * RAY_START_OFFSET);
	        ray.transform.rotation = camTransform.rotation;
	        rayInstances.Add(ray);

            Debug.Log("Placed a calibration ray");
	    }

	    bool ClosestPointsOnTwoLines(out Vector3 closestPointLine1, out Vector3 closestPointLine2, Vector3 linePoint1, Vector3 lineVec1, Vector3 linePoint2, Vector3 lineVec2)
	    {

	        closestPointLine1 = Vector3.zero;
	        closestPointLine2 = Vector3.zero;

	        float a = Vector3.Dot(lineVec1, lineVec1);
	        float b = Vector3.Dot(lineVec1, lineVec2);
	        float e = Vector3.Dot(lineVec2, lineVec2);

	        float d = a * e - b * b;

	        //lines are not parallel
	        if (d != 0.0f)
	        {

	            Vector3 r = linePoint1 - linePoint2;
	            float c = Vector3.Dot(lineVec1, r);
	            float f = Vector3.Dot(lineVec2, r);

	            float s = (b * f - c * e) / d;
	            float t = (a * f - c * b) / d;

	            closestPointLine1 = linePoint1 + lineVec1 * s;
	            closestPointLine2 = linePoint2 + lineVec2 * t;

	            return true;
	        }
	        else
	        {
	            return false;
	        }
	    }

	    /// <summary>
	    /// Scales the normalized line direction by the ratio of dot(planePoint - linePoint, normal)
	    /// to dot(lineVec, normal), and returns false when the line is parallel to the plane.
	    /// Example: from the origin along (0, 0, 1) to the plane through (0, 0, 5) with normal (0,
	    /// 0, 1), the factor is 5/1, giving (0, 0, 5).
	    /// </summary>
	    public static bool LinePlaneIntersection(out Vector3 intersection, Vector3 linePoint, Vector3 lineVec, Vector3 planeNormal, Vector3 planePoint)
	    {
	        intersection = Vector3.zero;
	        float intersection_factor;
	        float denominator = Vector3.Dot(planePoint - linePoint, planeNormal);
	        float numerator = Vector3.Dot(lineVec, planeNormal);
	        //line and plane are not parallel
	        if (numerator != 0)
	        {
	            intersection_factor = denominator / numerator;
				Vector3 Q = Vector3.Normalize(lineVec) * intersection_factor;
				intersection = linePoint + Q;
	            return true;
	        }
	        //line and plane are parallel
	        else
	        {
	            return false;
	        }
	    }

        /// <summary>
        /// The state is stored for every client type, but tutorial text and images change only on
        /// HoloLens.
        /// </summary>
        internal void SetState(GestureCalibrationState newState)
        {
            this.gestureCalibrationState = newState;

            var clientType = ClientChooser.GetClientType();
            if (clientType == ClientChooser.ClientType.HOLOLENS) {
                var index = (int)newState;
                // Skips states beyond the end of the string table and null entries before showing
                // text.
                if (index < TutorialStrings.Length && TutorialStrings[index] != null)
                {
                    HMDUIManager.Instance.SetTutorialText(TutorialStrings[(int)newState]);

                    if (gestureCalibrationState == GestureCalibrationState.PlacingFirstRay)
                    {
                        if (useMarker)
                        {
                            HMDUIManager.Instance.SetTutorialText("Look at the point where the marker should be, then click.");
                        }
                        else
                        {
                            HMDUIManager.Instance.SetTutorialText("Look at the point where the center should be, then click.");
                        }
                    }
                }
                // Sprites are indexed the same way, and the marker-choice step never shows one.
                if (newState != GestureCalibrationState.ChoosingMarker && index < TutorialSprites.Length && TutorialSprites[index] != null)
                {
                    HMDUIManager.Instance.SetTutorialImage(TutorialSprites[(int)newState]);
                }
            }
        }

        public void CleanupAndFinish()
	    {
	        for (int i = 0; i < rayInstances.Count; i++)
	        {
	            Destroy(rayInstances[i]);
	        }
	        rayInstances.Clear();
	        if (cubeInstance != null) {
	            Destroy(cubeInstance);
	            cubeInstance = null;
	        }
	        if (cursorInstance != null)
	        {
	            Destroy(cursorInstance);
	            cursorInstance = null;
	        }

			ApplicationUIState.setUIState(UIState.Running);
			// Set directly rather than through SetState, so no tutorial text or image is shown for
			// Done.
			gestureCalibrationState = GestureCalibrationState.Done;
	}
	}
}
