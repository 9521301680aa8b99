/*
 * A mesh component with its own layer id, whose UpdateTransparency reacts only when that id
 * matches. A value of 1 or more deactivates the object, 0 or less activates it with opaque
 * materials, and a value in between activates it and applies the value to its own renderer.
 */
using UnityEngine;
using UnityEngine.Rendering;

namespace IxvoVo
{
    class LayerMeshComponent : MeshComponent
    {
        public string LayerID { get; internal set; }

        internal void UpdateTransparency(string layerId, float newTransparencyValue)
        {
            if (layerId.Equals(LayerID))
            {
                if (newTransparencyValue >= 1)
                {
                    gameObject.SetActive(false);
                    return;
                }
                else if (newTransparencyValue <= 0)
                {
                    gameObject.SetActive(true);
                    MeshUtilities.SwitchToOpaqueMaterials(gameObject);
                    return;
                }
                else
                {
                    gameObject.SetActive(true);
                    MeshUtilities.UpdateTransparencyForMesh(GetComponent<MeshRenderer>(), newTransparencyValue);
                }
            }
        }
    }
}
