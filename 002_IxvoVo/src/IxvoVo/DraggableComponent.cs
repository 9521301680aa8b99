/*
 * Marks an object as draggable and holds a lock flag plus three drag direction vectors.
 * InitFromCache copies the vectors from cached entity data, and the empty Start and Update add no
 * per-frame behaviour.
 */
using UnityEngine;

namespace IxvoVo
{
    public class DraggableComponent : MonoBehaviour
    {
        public bool IsLocked { get; set; }

        public Vector3 dragVectorX { get; set; }
        public Vector3 dragVectorY { get; set; }
        public Vector3 dragVectorZ { get; set; }

        // Use this for initialization
        void Start()
        {
        }

        // Update is called once per frame
        void Update()
        {
        }

        internal void InitFromCache(CachedEntityDraggableData data)
        {
            dragVectorX = data.dragVectorX;
            dragVectorY = data.dragVectorY;
            dragVectorZ = data.dragVectorZ;
        }
    }
}
