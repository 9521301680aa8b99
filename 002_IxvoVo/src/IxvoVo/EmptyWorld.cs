/*
 * Loads a backdrop asset bundle as a child of this object once the loader reports its item list
 * ready, then shows or hides that backdrop. Visibility combines a stored setting with
 * EntityManager's iceScapesEnabled flag. Start polls every half second, loads the bundle and takes
 * the first child not named "World Center" as the backdrop. It moves that backdrop's renderers
 * onto the "SkyBox Light" layer and then applies visibility. Callers change visibility through
 * setBackdropVisibility, and showing also re-applies the backdrop's light state.
 */
using UnityEngine;

namespace IxvoVo {

    public class EmptyWorld : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so it points at the most recently awakened instance.
        /// </summary>
        public static EmptyWorld Instance;
        GameObject backdrop;
        bool _iceSettingBackdropVisibility = false;

        void Awake()
        {
            Instance = this;
        }

        // Start is called before the first frame update
        System.Collections.IEnumerator Start()
		{
            while (!AssetBundleLoaderManager.Instance.availableItemsReady) {
                yield return new WaitForSeconds(.5f);
            }
            AssetBundleLoaderManager.loadAssetBundle(AssetBundleLoaderManager.BundleType.GenericItem, "skyboxlite", null, gameObject, () => {
                for (int i = 0; i < gameObject.transform.childCount; i++)
                {
                    Transform child = gameObject.transform.GetChild(i);
                    // The first child with any other name wins; if "World Center" is the only
                    // child, backdrop stays null and show, hide and lighting become no-ops.
                    if(!child.gameObject.name.Equals("World Center"))
                    {
                        backdrop = child.gameObject;
                        break;
                    }
                }
                if (backdrop != null)
                {
                    foreach (var renderer in backdrop.GetComponentsInChildren<Renderer>())
                    {
                        renderer.gameObject.layer = LayerMask.NameToLayer("SkyBox Light");
                    }
                }
                updateBackdropVisibility();
            });
        }

        void hideBackdrop()
        {
            if(backdrop != null)
                backdrop.SetActive(false);
        }

        void showBackdrop()
        {
            if (backdrop != null)
                backdrop.SetActive(true);
            updateBackdropLighting();
        }

        // Update is called once per frame
        void Update()
        {
        }
        bool IsBackdropVisible
        {
            get
            {
                // Effective visibility is true only when the stored setting is true and iceScapes
                // is off; the setter stores the raw setting and ignores the flag.
                return _iceSettingBackdropVisibility && !EntityManager.Instance.iceScapesEnabled;
            }
            set { _iceSettingBackdropVisibility = value; }
        }
        internal void setBackdropVisibility(bool isBackdropVisible)
        {
            IsBackdropVisible = isBackdropVisible;
            // If this runs before the bundle has loaded, backdrop is null and nothing changes;
            // Start's load callback applies the stored setting later.
            updateBackdropVisibility();

        }

        internal void updateBackdropVisibility()
        {
            if (IsBackdropVisible)
                showBackdrop();
            else
                hideBackdrop();
        }

        internal void updateBackdropLighting()
        {
            if (backdrop != null)
            {
                Light[] lights = backdrop.GetComponentsInChildren<Light>();
                if (lights != null)
                {

                    // Lights are switched on exactly when iceScapes is disabled, so reaching this
                    // through showBackdrop turns them on.
                    bool lightEnabled = !EntityManager.Instance.iceScapesEnabled;
                    foreach (var light in lights)
                    {
                        light.enabled = lightEnabled;
                    }
                }
            }
        }
    }
}
