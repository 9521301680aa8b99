/*
 * Holds one internal GameObject reference, initially null, with no behavior.
 */
using UnityEngine;

namespace IxvoVo
{
    public class CollidableController
    {
        internal GameObject currentColliderWithSphere = null;
    }
}
