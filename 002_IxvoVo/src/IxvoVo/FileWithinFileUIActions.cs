/*
 * Rebuilds the on-screen list of EntityManager's file choices as clickable buttons. Awake
 * publishes the component through the static Instance. fillFileList holds a lock on the shared
 * fileChoices collection while it caches the scroll objects found by name and clears the old rows.
 * It then adds either a placeholder text or one button per entry, and a final pass sizes the
 * scroll content to fit. Clicking a button switches the UI to Running and triggers that entry's
 * pass-through action.
 */
using IxvoVo;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;
using System.IO;
using VRStandardAssets.Utils;

namespace IxvoVo
{
    public class FileWithinFileUIActions : MonoBehaviour
    {
        public static FileWithinFileUIActions Instance;

        GameObject fileFileScroll = null;
        GameObject fileFileScrollPane = null;

        private void Awake()
        {
            Instance = this;
        }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        public void fillFileList()
        {
            // Holding the lock for the whole rebuild keeps the entry count the same for both the
            // buttons and the height pass, provided other writers lock the same object.
            lock (EntityManager.Instance.fileChoices) {
                // Put in new list items.
                // Get the pane object reference.
                if (fileFileScroll == null)
                {
                    // Looked up by name only on the first call and then cached; GameObject.Find
                    // returns only active objects, so the scroll objects must be active at that
                    // moment.
                    fileFileScroll = GameObject.Find("FileWithinFile Scroll");
                }

                if (fileFileScrollPane == null)
                {
                    fileFileScrollPane = GameObject.Find("FileWithinFile Scroll Content");
                }

                string oneThing = "File";
                string pluralThing = oneThing + "s";
                Debug.Log("Reset " + pluralThing + " list...");
                // Destroy takes effect at the end of the frame, so childCount stays fixed during
                // this loop and indexing by i reaches every old row; the name suffix marks rows
                // that are still present until then.
                for (int i = 0; i < fileFileScrollPane.transform.childCount; i++)
                {
                    Component currentChild = fileFileScrollPane.transform.GetChild(i);
                    currentChild.gameObject.name = currentChild.gameObject.name + "__Destroy__";
                    GameObject.Destroy(currentChild.gameObject);
                }

                Debug.Log("Populate " + pluralThing + " list...");

                Calibration.shortestDimension();

                int itemHeight = 300;
                int itemVerticalSpace = 40;

                // Vars to track the placement of menu items, the entire row of them, and iterating for each row.
                int topEdgeOfItem = itemVerticalSpace;
                int columnXPos = itemVerticalSpace;
                int rowYPos = itemVerticalSpace;

                Debug.Log(pluralThing+" Count = " + EntityManager.Instance.fileChoices.Count);

                float scrollPaneWidth = 400f;
                string sizesStr = "";

                if (EntityManager.Instance.fileChoices.Count == 0) {
                    // Hmm, there are no files in the file list.
                    GameObject menuText = GameObject.Instantiate(Calibration.Instance.NoneAvailableTextPrefab);
                    menuText.transform.SetParent(fileFileScrollPane.transform, false);
                    menuText.GetComponent<Text>().text = "No " + pluralThing + " available.";
                }

                int j = 0;
                foreach (EntityManager.FileMenuButton fileMenuData in EntityManager.Instance.fileChoices.Values) {
                    Debug.Log("Going to create object for " + oneThing + " "+j+".");
                    // The kind of game object we create now varies depending on the type of this File.
                    GameObject currentMenuItemObj = GameObject.Instantiate(Calibration.Instance.GenericCalibrationButtonPrefab);
                    currentMenuItemObj.transform.SetParent(fileFileScrollPane.transform, false);
                    var itemRectTransform = currentMenuItemObj.GetComponent<RectTransform>();
                    var textComponents = currentMenuItemObj.GetComponentsInChildren<Text>();
                    // Expects the button prefab to hold at least two Text components: the first
                    // shows the filename and the second shows the 1-based position.
                    textComponents[0].fontSize = 20;
                    textComponents[0].text = fileMenuData.filename;
                    textComponents[1].fontSize = 20;
                    textComponents[1].text = ""+(j+1);

                    Button tempButton = currentMenuItemObj.GetComponent<Button>();
                    // C# gives a fresh foreach variable on each iteration, so each listener acts
                    // on its own entry.
                    tempButton.onClick.AddListener(() => {
                        ApplicationUIState.setUIState(UIState.Running);
                        if ((fileMenuData.interactiveObject != null) && (fileMenuData.interactiveObject.interactive != null)) {
                            // The extra action text is set only around this one call and cleared
                            // right after, so later actions on the same object run without it.
                            fileMenuData.interactiveObject.extraAction = ";reverseAtState=1";
                            EntityManager.Instance.HandlePassThroughAction(fileMenuData.interactiveObject, true);
                            fileMenuData.interactiveObject.extraAction = "";
                        }
                    });

                    if (ClientChooser.isStandardVR() || ClientChooser.isMobileHMD()) {
                        // Make a collider aligned with the rect transform.
                        VRInteractiveItem vrInteractable = currentMenuItemObj.GetComponent<VRInteractiveItem>();
                        // The collider is set up only when the VR component is added here; an item
                        // that already has one keeps its existing collider.
                        if (vrInteractable == null)
                        {
                            vrInteractable = currentMenuItemObj.AddComponent<VRInteractiveItem>();
                            vrInteractable.item = currentMenuItemObj;
                            BoxCollider tempCollider = currentMenuItemObj.GetComponent<BoxCollider>();
                            if (tempCollider == null)
                            {
                                tempCollider = currentMenuItemObj.AddComponent<BoxCollider>();
                            }

                            // Make the box collider the same shape as the rect transform's box shape.
                            var tempRect = currentMenuItemObj.GetComponent<RectTransform>();
                            // A center of (150,-150) with a size of 300 by 300 makes the box reach
                            // from the object's origin 300 units right and 300 units down.
                            tempCollider.center = new Vector3(150f, -150f, 0f);
                            tempCollider.size = new Vector3(300f, 300f, 0f);
                        }
                    }

                    // Try to get the material if it exists.
                    if ((fileMenuData.interactiveObject != null) && (fileMenuData.interactiveObject.interactive != null)) {
                        // Assumes the interactive object has a MeshRenderer on itself or on a
                        // child; that renderer's main texture, if any, becomes the button image.
                        Texture image = fileMenuData.interactiveObject.interactive.GetComponentInChildren<MeshRenderer>().material.GetTexture("_MainTex");
                        if (image != null)
                        {
                            tempButton.GetComponentInChildren<RawImage>().texture = image;
                        }
                    }
                    j++;
                }

                // Any topEdgeOfItem after adding 340 exceeds 400-340=60, so every entry starts a
                // new row and rowYPos = 40 + 340 x n. With three files the content height is 40 +
                // 1020 + 300 = 1360; with none it is 340.
                for (j = 0; j < EntityManager.Instance.fileChoices.Count; j++) {
                    topEdgeOfItem = topEdgeOfItem + itemHeight + itemVerticalSpace;
                    sizesStr = sizesStr + ", " + topEdgeOfItem + "\n";
                    if (topEdgeOfItem > (scrollPaneWidth - (itemHeight + itemVerticalSpace)))
                    {
                        topEdgeOfItem = itemVerticalSpace;
                        rowYPos = rowYPos + itemHeight + itemVerticalSpace;
                    }
                }
                // Reset what is called from the anchors component part of the rect transform on the scrollpanel content.
                fileFileScrollPane.GetComponent<RectTransform>().SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, 0f, rowYPos + itemHeight);
            }
        }
    }
}
