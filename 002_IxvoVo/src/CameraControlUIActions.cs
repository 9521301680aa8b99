using AldeVan;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

/// <summary>
/// Sliders map screen positions to depth-of-field values. Each drag locks camera movement, and the
/// settings are stored only on release.
/// </summary>
public class CameraControlUIActions : MonoBehaviour {

	public Image LeftWedge;                 // Image representing half of the FOV wedge on the left
	public Image RightWedge;                // Image representing half of the FOV wedge on the right
	public Text AngleText;                  // Text representing actual angle, in degrees
    public GameObject FocalPlaneSlider;     // UI element to control focal plane distance
    public GameObject ShallowDeepSlider;    // UI element to control shallow depth distance
    public TogglableGraphic DOFButtonToggle;
    public Text SceneText;
    public Text SceneTextShadow;

    public static CameraControlUIActions Instance;

	private const float DEFAULT_FIELD_OF_VIEW = 70f;    // Post-processing effects are created assuming 70-deg FOV. Text should look clearest at that FOV.
	private const float MINIMUM_ANGLE = 5f;
    private const float MAXIMUM_ANGLE = 175f;
    private const float DRAG_SPEED = 1f;

    // Min/Max Y coordinates for slider
    private const float MIN_FOCAL_PLANE_SLIDER_Y = 153f;
    private const float MAX_FOCAL_PLANE_SLIDER_Y = 470f;

    // Minimum and maximum focal plane distances, calculated emperically
    private const float MINIMUM_FOCAL_PLANE_DISTANCE = 0f;
    private const float MAXIMUM_FOCAL_PLANE_DISTANCE = 30.5f;

    // Min/Max X coordinates for slider
    private const float MIN_SHALLOW_DEEP_SLIDER_X = 92f;
    private const float MAX_SHALLOW_DEEP_SLIDER_X = 300f;

    float dragStartY;
	float dragStartFOV;

    public void Awake() {
        Instance = this;
    }

    private void Start() {
		Hide();
	}

    private void Update() {
      
    }

    public void SetVisibility(bool visible) {
        if (visible) {
            Show();
        } else {
            Hide();
        }
    }

    public void Show() {
        gameObject.SetActive(true);
        GameObject xrCamera = ClientChooser.getMainCamera();

        // get the dof post processing profile
        DepthOfField profile = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>();

        // Focal Plane

        float newY = (MAX_FOCAL_PLANE_SLIDER_Y - MIN_FOCAL_PLANE_SLIDER_Y) * (profile.focusDistance.value - MINIMUM_FOCAL_PLANE_DISTANCE) / (MAXIMUM_FOCAL_PLANE_DISTANCE - MINIMUM_FOCAL_PLANE_DISTANCE) + MIN_FOCAL_PLANE_SLIDER_Y;
        // Focus distance 0–30.5 maps linearly to y 153–470. For example, 15.25 gives 317 * 0.5 +
        // 153 = 311.5.
        FocalPlaneSlider.transform.position = new Vector3(FocalPlaneSlider.transform.position.x, newY, 0);

        // Shallow Deep

        float newX = (MAX_SHALLOW_DEEP_SLIDER_X - MIN_SHALLOW_DEEP_SLIDER_X) * (profile.focalLength.value - MAX_SHALLOW_DEEP_SLIDER_X) / (-MAX_SHALLOW_DEEP_SLIDER_X) + MIN_SHALLOW_DEEP_SLIDER_X;
        ShallowDeepSlider.transform.position = new Vector3(newX, ShallowDeepSlider.transform.position.y, 0);

        UpdateFOVUI(CameraControl.getHorizontalFieldOfView(xrCamera));
        UpdateDOFTextUI();
        if (profile.enabled.value) {
            DOFButtonToggle.Focus();
        } else {
            DOFButtonToggle.UnFocus();
        }
    }

    public void Hide() {
        gameObject.SetActive(false);
    }

    internal void UpdateDOFTextUI()
    {
        BookmarkScene currentBookmarkScene = CameraControl.getCurrentBookmarkSpy();
        if(currentBookmarkScene != null)
        {
            SceneText.text = currentBookmarkScene.getName() + " Settings";
        } else
        {
            SceneText.text = "General Settings";
        }
        SceneTextShadow.text = SceneText.text;
    }

    /// <summary>
    /// Flips the profile and the button together, then stores the DOF settings.
    /// </summary>
    public void DepthOfFieldToggleClicked() {
        DepthOfField profile = ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>();
        if (profile.enabled.value) {
            profile.enabled.Override(false);
            DOFButtonToggle.UnFocus();
        } else {
            profile.enabled.Override(true);
            DOFButtonToggle.Focus();
        }
        CameraControl.Instance.assignPostProcessingToDOFSettings();
    }

    public void DefaultFieldOfViewClicked()
	{
		// Post-processing effects & text are optimized for 70-degree FOV. If we ask for a vertical FOV of 70-degrees,
		// the horizontal FOV should be 70-degrees, too. (Based on the aspect ratio of the view, the vertical FOV might
		// be different from the horizontal FOV, so question asked was for a vertical FOV.)
		CameraControl.setVerticalFieldOfView(DEFAULT_FIELD_OF_VIEW);

		float newHorizontalFOV = (float)CameraControl.getHorizontalFieldOfView(DEFAULT_FIELD_OF_VIEW);
		UpdateFOVUI(newHorizontalFOV);
	}

	public void OnDragStartFieldOfView(BaseEventData args) {
		PointerEventData ped = (args as PointerEventData);
        IxvoVo.UserInteractionManager.Instance.LockCameraMovement();

		// Measured from the press position rather than the last frame. Dragging down 20 pixels
		// adds 20 degrees.
		dragStartY = ped.pressPosition.y;
		dragStartFOV = CameraControl.getHorizontalFieldOfView(ClientChooser.getMainCamera());
	}

	public void OnDragFieldOfView(BaseEventData args) {
		PointerEventData ped = (args as PointerEventData);
		float dragAmountY = dragStartY - ped.position.y;
        float newFOV = dragStartFOV + dragAmountY * DRAG_SPEED;

        // Restrict FOV to 5-175 degree range
        newFOV = Mathf.Max(MINIMUM_ANGLE, newFOV);
        newFOV = Mathf.Min(MAXIMUM_ANGLE, newFOV);

        CameraControl.setHorizontalFieldOfView(newFOV);
        UpdateFOVUI(newFOV);
    }

    /// <summary>
    /// The FOV is applied live during the drag; assignFov runs only on release.
    /// </summary>
    public void OnDragEndFieldOfView(BaseEventData args) {
        IxvoVo.UserInteractionManager.Instance.UnlockCameraMovement();
        CameraControl.Instance.assignFov();
    }

    public void OnDragStartFocalPlane(BaseEventData args) {
        IxvoVo.UserInteractionManager.Instance.LockCameraMovement();
	}

	public void OnDragFocalPlane(BaseEventData args) {
        // Get proposed next y value
        PointerEventData ped = (args as PointerEventData);
        // Clamped to the slider range, then mapped back as the inverse of Show. For example, y
        // 311.5 gives a focus of 15.25.
        float newY = Mathf.Min(ped.position.y, MAX_FOCAL_PLANE_SLIDER_Y);
        newY = Mathf.Max(newY, MIN_FOCAL_PLANE_SLIDER_Y);
        // Move it
        FocalPlaneSlider.transform.position = new Vector3(FocalPlaneSlider.transform.position.x, newY, 0);
        // Update depth of field
        ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>().focusDistance.Override((newY - MIN_FOCAL_PLANE_SLIDER_Y) * (MAXIMUM_FOCAL_PLANE_DISTANCE - MINIMUM_FOCAL_PLANE_DISTANCE) / (MAX_FOCAL_PLANE_SLIDER_Y - MIN_FOCAL_PLANE_SLIDER_Y) + MINIMUM_FOCAL_PLANE_DISTANCE);
    }
    
    /// <summary>
    /// Dragging changes only the live profile; the DOF settings are stored here.
    /// </summary>
    public void OnDragEndFocalPlane(BaseEventData args) {
        IxvoVo.UserInteractionManager.Instance.UnlockCameraMovement();
        CameraControl.Instance.assignPostProcessingToDOFSettings();
    }

    public void OnDragStartShallowDeep(BaseEventData args) {
        IxvoVo.UserInteractionManager.Instance.LockCameraMovement();
    }

    public void OnDragShallowDeep(BaseEventData args) {
        // Get proposed next x value
        PointerEventData ped = (args as PointerEventData);
        float newX = Mathf.Min(ped.position.x, MAX_SHALLOW_DEEP_SLIDER_X);
        newX = Mathf.Max(newX, MIN_SHALLOW_DEEP_SLIDER_X);
        // Move it
        ShallowDeepSlider.transform.position = new Vector3(newX, ShallowDeepSlider.transform.position.y, 0);
        // Update depth of field
        ClientChooser.PPVolumeChooser.currentVolume.profile.GetSetting<DepthOfField>().focalLength.Override(-MAX_SHALLOW_DEEP_SLIDER_X * (newX - MIN_SHALLOW_DEEP_SLIDER_X) / (MAX_SHALLOW_DEEP_SLIDER_X - MIN_SHALLOW_DEEP_SLIDER_X) + MAX_SHALLOW_DEEP_SLIDER_X);
    }

    public void OnDragEndShallowDeep(BaseEventData args) {
        IxvoVo.UserInteractionManager.Instance.UnlockCameraMovement();
        CameraControl.Instance.assignPostProcessingToDOFSettings();
    }

    /// <summary>
    /// Resizing the window changes the aspect ratio, so the horizontal FOV is read again.
    /// </summary>
    public void OnWindowRectChanged() {
        GameObject xrCamera = ClientChooser.getMainCamera();
        if(xrCamera != null) {
            float currentFOV = CameraControl.getHorizontalFieldOfView(xrCamera);
            UpdateFOVUI(currentFOV);
        }
    }

	private void UpdateFOVUI(float newFOV)
	{
        // Each wedge fills half the angle of a full circle. At 70 degrees, each side is 70 / 360 /
        // 2 ≈ 0.097.
        float fraction = (float)newFOV / 360f / 2f;
		LeftWedge.fillAmount = fraction;
		RightWedge.fillAmount = fraction;
		AngleText.text = Mathf.RoundToInt(newFOV).ToString();
    }
}
