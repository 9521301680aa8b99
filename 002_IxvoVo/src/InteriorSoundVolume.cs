using UnityEngine;
using IxvoVo;

// Attach this script to an object with the interior audio and a mesh collider
// Make sure the mesh collider is resized to correspond to closely enclose the interior space
public class InteriorSoundVolume : MonoBehaviour
{
    /// <summary>
    /// Shared by every instance, so the viewer counts as inside if any enclosing collider hit on
    /// the last check.
    /// </summary>
    internal static bool isInside = false;

    private static float allowCheck = 0f;
    private static float lastCheck = 0f;

    void Start()
    {
    }
    
    void Update()
    {
        // Every quarter second the flag resets and this frame is marked so each instance's
        // LateUpdate can recheck.
        if (Time.time > lastCheck + 0.25f)
        {
            isInside = false;
            allowCheck = Time.time;
        }
    }

    void LateUpdate()
    {
        // Stops once any instance has set the flag, and only runs in the frame Update marked.
        if (isInside || allowCheck != Time.time)
            return;

        GameObject cameraObject = ClientChooser.getMainCamera();
        if (cameraObject == null)
            return;

        // save camera's position to a temporary Vector3 object
        Vector3 cameraPosition = Vector3.zero;
        cameraPosition = cameraObject.transform.position;

        MeshCollider m = this.gameObject.GetComponent<MeshCollider>();
        if (m != null)
        {
            Ray r = new Ray(cameraPosition, -Vector3.up);
            RaycastHit hit;
            // Casts straight down up to 5 units; a collider farther below the camera does not
            // count as inside.
            if (m.Raycast(r, out hit, 5f))
            {
                isInside = true;
            }
        }

        lastCheck = Time.time;
    }
}
