using UnityEngine;

namespace IxvoVo
{
public class SemiTransparentPass : MonoBehaviour
{
	public const string PREFS_SEMI_TRANSPARENT_VALUE =
		"PREFS_SEMI_TRANSPARENT_VALUE";
    public float AlphaValue = 0.75f;  // in 0..1
    public GameObject CompositeQuadPrefab;

    private RenderTexture renderTexture = null;
    private GameObject childCameraObject = null;
    private GameObject CompositeQuad = null;
    private GameObject CompositeCam = null;
    private int cullingMask;
    private Material materialClone;
    private bool currentlyOpaque = true;

	void Start()
    {
        // The original culling mask is kept so the opaque state can restore it exactly.
        cullingMask = GetComponent<Camera>().cullingMask;
        CompositeQuad = Instantiate(CompositeQuadPrefab);
        CompositeCam = getCompositeCamera();
        CompositeCam.SetActive(false);
        // A separate material instance is made so alpha changes do not touch the prefab's
        // material.
        materialClone = new Material(CompositeQuad.GetComponent<MeshRenderer>().material);
        if (PlayerPrefs.HasKey(
            PREFS_SEMI_TRANSPARENT_VALUE))
        {
            AlphaValue = PlayerPrefs.GetFloat(
                PREFS_SEMI_TRANSPARENT_VALUE);
        }
    }

	private GameObject getChildCamera()  
	{
		if (childCameraObject == null)
		{
			childCameraObject = new GameObject("Child Camera");
			childCameraObject.transform.SetParent(transform, false);
			childCameraObject.transform.localPosition = Vector3.zero;
			childCameraObject.transform.localRotation = Quaternion.identity;
			childCameraObject.AddComponent<Camera>();
			// The child camera draws only the scene layers, so the main camera can be narrowed to
			// the camera-feed layers while transparency is on.
			childCameraObject.GetComponent<Camera>().cullingMask = (1 << LayerMask.NameToLayer("Default") |
			                                                        1 << LayerMask.NameToLayer("TransparentFX") |
			                                                        1 << LayerMask.NameToLayer("Ignore Raycast") | 
			                                                        1 << LayerMask.NameToLayer("UI"));
		}
		return childCameraObject;
	}

    private GameObject getCompositeCamera()
    {
        if (CompositeCam == null)
        {
            CompositeCam = new GameObject("Composite Camera");
            CompositeCam.transform.localPosition = Vector3.zero;
            CompositeCam.transform.localRotation = Quaternion.identity;
            CompositeCam.AddComponent<Camera>();
            Camera cam = CompositeCam.GetComponent<Camera>();
            cam.orthographic = true;
            // The composite camera sees only the Ortho layer; an orthographic size of 0.5 makes a
            // one-unit-high quad fill the view height.
            cam.cullingMask = 1 << LayerMask.NameToLayer("Ortho");
            // No clear, so the composite quad is drawn over what the main camera has already
            // rendered; depth 90 puts it after the other cameras.
            cam.clearFlags = CameraClearFlags.Nothing;
            cam.orthographicSize = 0.5f;
            cam.depth = 90;
        }
        return CompositeCam;
    }

    void Update()
	{
        // check if transparency should be on
		bool isCalibrated = Calibration.Instance.isNormalRunning();
        bool isPreciseMode = false;
        // isPreciseMode is always false here, so this branch is never taken and the else branch
        // runs every frame.
        bool transparencyOn = (Settings.isWorldTransparent &&
                               isCalibrated &&
                               isPreciseMode);
		if (transparencyOn)
		{
            Camera mainCamera = GetComponent<Camera>();

            // set its culling mask back to idle
            if (currentlyOpaque)
            {
                currentlyOpaque = false;
                mainCamera.cullingMask = 1 << LayerMask.NameToLayer("ARKit Plane") | 1 << LayerMask.NameToLayer("ARCamera");
            }

			// turn on child camera
			GameObject childCamera = getChildCamera();
			childCamera.SetActive(true);
			Camera child = childCamera.GetComponent<Camera>();
			// Depth above the main camera so the child renders after it.
			child.depth = mainCamera.depth + 10;

			// match the fov up to ARCamera
			child.fieldOfView = mainCamera.fieldOfView;

            // clear the child to a transparent color in order to preserve alpha
            child.clearFlags = CameraClearFlags.SolidColor;
            child.backgroundColor = Color.clear;

            // bizarre hack, but it is what it is: must assign projectionMatrix in lieu of fov
            // note that setting fov to the same value doesn't do it
            // https://forum.unity3d.com/threads/resetting-cameras-view-frustum-results-in-nan-matrix-exception-unless-the-projection-matrix-is-recalculated.34015/
            child.projectionMatrix = mainCamera.projectionMatrix;

            // child camera render texture should match screen real estate
			if (this.renderTexture == null ||
               this.renderTexture.width != Screen.width ||
			   this.renderTexture.height != ClientChooser.getScreenHeightWithoutUI())
			{
				// The texture is rebuilt only when missing or when the screen size changes, and it
				// is reassigned to the child camera then.
				this.renderTexture = new RenderTexture(
					Screen.width,
                    ClientChooser.getScreenHeightWithoutUI(),
					24, // to allow z-buffer
					RenderTextureFormat.ARGB32);
				child.targetTexture = this.renderTexture;
			}

            // render the child camera output into the texture
			child.Render();

            // quad will display it and can itself adjust transparency
            materialClone.SetTexture("_MainTex", child.targetTexture);
			materialClone.SetColor(
				"_Color",
				new Color(
					materialClone.color.r,
					materialClone.color.g,
					materialClone.color.b,
					AlphaValue));
            CompositeQuad.GetComponent<MeshRenderer>().material = materialClone;

            // quad has to fill the screen
            CompositeQuad.transform.localScale = new Vector3(
                ((float)Screen.width / ClientChooser.getScreenHeightWithoutUI()),
                1,
                1);

            // finally, turn on composite camera
            CompositeCam.SetActive(true);
        }
		else
		{
            // turn culling mask back on for the Idle state
            if (!currentlyOpaque)
            {
                currentlyOpaque = true;
                GetComponent<Camera>().cullingMask = cullingMask;
            }
            
		    // Both helper cameras are switched off every frame while opaque.
		    getChildCamera().SetActive(false);
            CompositeCam.SetActive(false);
		}
	}
}
}
