/*
 * Places a cursor quad where the main camera's view ray hits scene geometry within 20 units, while
 * the window is visible.
 */
using UnityEngine;

public class IntersectingCursor : MonoBehaviour
{
    public GameObject CursorQuad;
    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        GameObject mainCamera = ClientChooser.getMainCamera();

        if (IxvoVo.ApplicationStateManager.Instance.IsWindowVisible())
        {
            RaycastHit hit;
            // The layer mask skips layer 2, Unity's Ignore Raycast layer.
            if (Physics.Raycast(mainCamera.transform.position, mainCamera.transform.forward, out hit, 20, ~(1 << 2)))
            {
                // Lifted 0.1 units above the hit point and turned to face into the surface.
                CursorQuad.transform.position = new Vector3(hit.point.x, hit.point.y + .1f, hit.point.z);
                CursorQuad.transform.rotation = Quaternion.LookRotation(-hit.normal);
            }
            else
            {
                // With no hit, the cursor floats 2 units ahead of the camera with the camera's
                // rotation.
                CursorQuad.transform.localPosition = mainCamera.transform.position + 2 * mainCamera.transform.forward;
                CursorQuad.transform.rotation = mainCamera.transform.rotation;
            }
        }
    }
}
