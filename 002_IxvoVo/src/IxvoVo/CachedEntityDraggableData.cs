/*
 * Caches three drag vectors, labelled X, Y and Z, as settable properties.
 */
using UnityEngine;

namespace IxvoVo
{
    public class CachedEntityDraggableData
    {
		public Vector3 dragVectorX { get; set; }
        public Vector3 dragVectorY { get; set; }
        public Vector3 dragVectorZ { get; set; }
    }
}
