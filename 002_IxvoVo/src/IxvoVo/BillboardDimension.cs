/*
 * Places a dimension label near a reference point and draws a thin cylinder from that point to the
 * label. Start creates the cylinder once, under the MeasuringToolManager instance's transform, and
 * then calls updatePosition. updatePosition chooses the label position from the camera's height
 * and the flip flag. LateUpdate turns the label toward the camera every frame. Enabling, disabling
 * and destroying this component are mirrored onto the cylinder, which sits outside this object's
 * hierarchy.
 */
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo {
    public class BillboardDimension : MonoBehaviour {
        [SerializeField, HideInInspector] internal bool flip = false;
        [SerializeField, HideInInspector] internal Vector3 referencePoint = Vector3.zero;
        [SerializeField, HideInInspector] internal Vector3 localPoint = Vector3.zero;
        GameObject lineHelper = null;

        // Use this for initialization
        void Start() {
            if (lineHelper == null) {
                lineHelper = GameObject.CreatePrimitive(PrimitiveType.Cylinder);
                lineHelper.name = "lineHelper";
                lineHelper.transform.SetParent(MeasuringToolManager.Instance.transform, false);
                lineHelper.GetComponent<MeshRenderer>().material = Resources.Load("Materials/GradientMaterial", typeof(Material)) as Material;
                lineHelper.layer = LayerMask.NameToLayer("Ignore Raycast");
                lineHelper.transform.localScale = new Vector3(0.003f, 0.11f, 0.003f);
                lineHelper.transform.up = Vector3.up;
                lineHelper.SetActive(true);

                updatePosition();
            }
        }

        // Update is called once per frame
        void Update() {
        }
        
        /// <summary>
        /// Example with flip false, the camera above, referencePoint (0,1,0) and camera forward
        /// (0,0,1): localPoint becomes (0,1.25,0), then (0,1.25,-0.15), and the cylinder is
        /// centered at (0,1.125,-0.075).
        /// </summary>
        internal void updatePosition() {
            var cam = ClientChooser.getMainCamera();
            localPoint = referencePoint;
            if (cam.transform.position.y > referencePoint.y) {
                if (!flip) {
                    localPoint.y += 0.25f;
                }
                else {
                    // With flip set, the camera height has no effect: both branches move the label
                    // 0.1 toward the camera, and the step below adds 0.15 more, for 0.25 in total.
                    localPoint = referencePoint - cam.transform.forward * 0.1f;
                }
            }
            else {
                if (!flip) {
                    localPoint.y -= 0.25f;
                }
                else {
                    localPoint = referencePoint - cam.transform.forward * 0.1f;
                }
            }
            localPoint -= cam.transform.forward * 0.15f;

            this.transform.position = localPoint;
            if (lineHelper != null) {
                // Make up vector point to local point from reference point.
                lineHelper.transform.position = (referencePoint + localPoint) * 0.5f;
                // Now try to rotate the line cylinder vertically.
                lineHelper.transform.up = (localPoint - referencePoint).normalized;
            }
        }

        void LateUpdate() {
            // Rotate towards camera.
            var cam = ClientChooser.getMainCamera();
            this.transform.rotation = cam.transform.rotation;
            // Zeroing y before reassigning right keeps the label's horizontal axis level even when
            // the camera rolls.
            Vector3 temp = this.transform.right;
            temp.y = 0;
            this.transform.right = temp.normalized;
        }

        // Handle enabling and disabling objects.
        void OnEnable() {
            // Grab the lineHelper if it exists and turn it on;
            if (lineHelper != null) {
                lineHelper.SetActive(true);
            }
        }
        void OnDisable() {
            if (lineHelper != null) {
                lineHelper.SetActive(false);
            }
        }

        /// <summary>
        /// The cylinder is parented to the manager rather than to this object, so without this it
        /// would outlive the label.
        /// </summary>
        private void OnDestroy() {
            if (lineHelper != null) {
                Destroy(lineHelper);
            }
        }
    }
}
