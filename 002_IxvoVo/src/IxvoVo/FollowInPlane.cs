using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Ensures a gameobject only follows another gameobjects position in the horizontal plane, keeping its own height
    /// </summary>
    public class FollowInPlane : MonoBehaviour
    {

        public GameObject source = null;

        void LateUpdate()
        {
            if (source != null)
            {
                Vector3 pos = source.transform.position;
                // Copies the source's x and z but keeps this object's own height, and runs in
                // LateUpdate so it sees the source's position after this frame's movement.
                pos.y = transform.position.y;
                transform.position = pos;
            }

        }
    }
}
