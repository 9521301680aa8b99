/*
 * Floating action bar with Level and Rotate buttons. Show records the camera pose it appeared for.
 * Update hides the bar after 5 s without the pointer over it, or sooner once the camera leaves
 * that pose, unless a bookmark animation is playing. MouseEntered and MouseExited keep it alive
 * while hovered.
 */
using UnityEngine;

public class FloatingHUDUIActions : MonoBehaviour
{
    public static FloatingHUDUIActions Instance { get; private set; }

    private bool mShowing;
    private bool mMouseOver;
    private float shownTime;
    private static readonly float SHOW_DURATION = 5.0f;

    private AldeVan.RotateAroundEntityAction rotateAction;
    private AldeVan.LevelOnEntityAction levelAction;

    /// <summary>
    /// Stored in the same space as the check in Update, which uses the camera's localPosition and
    /// its forward direction in the parent's space.
    /// </summary>
    private Vector3 camPosition, camForward;

    void Awake()
    {
        Instance = this;
    }

    // Use this for initialization
    void Start()
    {
        gameObject.SetActive(false);
        mShowing = false;
        rotateAction = new AldeVan.RotateAroundEntityAction("Rotate 90 Around Selected", AldeVan.RotateAroundEntityAction.RotateAmount.CLOCKWISE90);
        levelAction = new AldeVan.LevelOnEntityAction();
    }

    // Update is called once per frame
    void Update()
    {
        if (mShowing)
        {
            if (mMouseOver)
            {
                // Refreshing the start time while the pointer is over the bar means the 5 s
                // countdown begins again after the pointer leaves.
                shownTime = Time.time;
            }
            else
            {
                if (Time.time - shownTime > SHOW_DURATION)
                {
                    Hide();
                }
                else if (!AldeVan.Animation.isPlayingBookmarks())
                {
                    GameObject camera = ClientChooser.getMainCamera();
                    if (camera != null)
                    {
                        Vector3 currentForward =
                            camera.transform.parent.InverseTransformDirection(camera.transform.forward);
                        // The bar hides once the camera moves more than about 0.032 units (the
                        // square root of 0.001) or turns by more than about 2.6° (the arccosine of
                        // 0.999).
                        if ((camera.transform.localPosition - camPosition).sqrMagnitude > 0.001f ||
                            Vector3.Dot(currentForward, camForward) < 0.999f)
                        {
                            Hide();
                        }
                    }
                }
            }
        }
    }

    public void Show(Vector3 position, Vector3 target)
    {
        mShowing = true;
        shownTime = Time.time;
        gameObject.SetActive(true);
        camPosition = position;
        camForward = (target - position).normalized;
    }

    public void Hide()
    {
        mShowing = false;
        gameObject.SetActive(false);
    }

    /// <summary>
    /// Updates the reference pose without restarting the timer or showing the bar.
    /// </summary>
    public void SetIdealCamera(Vector3 position, Vector3 target)
    {
        camPosition = position;
        camForward = (target - position).normalized;
    }
    
    public void LevelButtonClicked()
    {
        levelAction.actionPerformed();
    }

    public void RotateButtonClicked()
    {
        // Stops MoveCamera's rotate-around-entity mode before running the 90° rotation.
        MoveCamera.Instance.RotatingAroundEntity = false;
        rotateAction.actionPerformed();
    }

    public void MouseEntered()
    {
        mMouseOver = true;
    }

    public void MouseExited()
    {
        mMouseOver = false;
    }
}
