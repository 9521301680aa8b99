/*
 * Applies layer transparency to an entity whose meshes may sit on layers other than the entity's
 * own.
 */
using UnityEngine;

namespace IxvoVo
{
    class LayerOnMeshEntityComponent : EntityComponent
    {
        public override void UpdateTransparency(string layerId, float newTransparencyValue)
        {
            // Passing true includes inactive children, so meshes hidden by an earlier value of 1
            // or more can be shown again.
            LayerMeshComponent[] meshComponents = gameObject.GetComponentsInChildren<LayerMeshComponent>(true);
            foreach (LayerMeshComponent meshComponent in meshComponents)
            {
                // A mesh is affected when either the entity's layer or its own LayerID matches; a
                // null mesh layer leaves only the entity check. Unlike the base method, this never
                // deactivates the entity object itself.
                if ((layerId.Equals(LayerID) /* the whole entity is on the layer*/ || (meshComponent.LayerID != null && meshComponent.LayerID.Equals(layerId)) /*the entity has part of itself on a layer*/)) 
                { 
                    if (newTransparencyValue >= 1)
                    {
                        meshComponent.gameObject.SetActive(false);
                    }
                    else if (newTransparencyValue <= 0)
                    {
                        meshComponent.gameObject.SetActive(true);
                        MeshUtilities.SwitchToOpaqueMaterials(meshComponent.gameObject);
                    }
                    else
                    {
                        meshComponent.gameObject.SetActive(true);
                        MeshUtilities.UpdateTransparencyForMesh(meshComponent.gameObject.GetComponent<MeshRenderer>(), newTransparencyValue);
                    }
                }
            }
        }
    }
}
