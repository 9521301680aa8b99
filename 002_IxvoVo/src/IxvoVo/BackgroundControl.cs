/*
 * Keeps a background image panel sized to fill the main camera's view at the panel's depth, and
 * lets other code swap the image it shows. Awake registers the single static instance and hides
 * the object. Update recomputes the size only when the screen width or the height from
 * ClientChooser changes, and caches both values so the work runs once per change.
 */
using AldeVan;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo
{
    public class BackgroundControl : MonoBehaviour, SpriteRequester
    {
        public static BackgroundControl Instance;

        private int width;
        private int height;

        // Use this for initialization
        void Awake()
        {
            Instance = this;
            this.gameObject.SetActive(false);
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
            if (Screen.width != width || ClientChooser.getScreenHeightWithoutUI() != height)
            {
                Camera mainCamera = ClientChooser.getMainCamera().GetComponent<Camera>();
                float distance = transform.localPosition.z;
                // The frustum height at depth d is 2·d·tan(fov/2). For example, d = 10 with a 60°
                // vertical field of view gives about 11.55 units.
                float viewHeight = (2.0f * distance) * Mathf.Tan(Mathf.Deg2Rad * mainCamera.fieldOfView * 0.5f);
                float viewWidth = (2.0f * distance) * Mathf.Tan(Mathf.Deg2Rad * CameraControl.getHorizontalFieldOfView(mainCamera.fieldOfView) * 0.5f);

                RectTransform rectTransform = gameObject.GetComponent<RectTransform>();
                // The 10 extra units on each axis make the panel larger than the computed view.
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, viewWidth + 10);
                rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, viewHeight + 10);

                width = Screen.width;
                height = ClientChooser.getScreenHeightWithoutUI();
            }
        }

        public void updateSprite(Sprite sprite)
        {
            GetComponentInChildren<Image>().sprite = sprite;
        }
    }
}
