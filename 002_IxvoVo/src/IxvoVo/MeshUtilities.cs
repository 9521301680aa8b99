/*
 * Switches meshes between their cached opaque and translucent materials. UpdateTransparencyForMesh
 * picks the classic or reveal material key for the current 3D style, puts the translucent material
 * on the renderer and scales its alpha from the opaque material's colour. SwitchToOpaqueMaterials
 * hands every renderer under an object back to restoreMaterial.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo
{
    class MeshUtilities
    {
        public static void UpdateTransparencyForMesh(MeshRenderer mesh, float newTransparencyValue)
        {
            MeshComponent meshComp = mesh.GetComponent<MeshComponent>();
            String material = "";
            // A renderer without a MeshComponent is left unchanged.
            if (meshComp != null)
            {                
                if(RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.CLASSIC)
                {
                    material = meshComp.classicMaterialKey;
                }
                else if(RenderingManager.Instance.current3dStyle == RenderingManager.Styles3DEnum.REVEAL)
                {
                    material = meshComp.materialKey;
                }

                Material translucentMat = EntityManager.Instance.getTranslucentMaterial(material);
                Material origMaterial = EntityManager.Instance.getMaterial(material);

                mesh.sharedMaterial = translucentMat;
                
                Color color = origMaterial.GetColor("_Color");
                // A transparency value t gives alpha (1 - t) times the opaque alpha. For example,
                // t = 0.25 on alpha 0.8 gives 0.6, and t = 1 makes the mesh fully clear.
                float alphaInvertedDashboard = (1.0f - newTransparencyValue);
                translucentMat.SetColor("_Color", new Color(color.r, color.g, color.b, alphaInvertedDashboard * color.a));

            }
        }

        public static void SwitchToOpaqueMaterials(GameObject gameObject)
        {

            // Covers the object's own renderer and its active descendants; the default
            // GetComponentsInChildren skips inactive children.
            MeshRenderer[] renderers = gameObject.GetComponentsInChildren<MeshRenderer>();
            for (int i = 0; i < renderers.Length; i++)
            {
                RenderingManager.Instance.restoreMaterial(renderers[i]);
            }
        }
    }
}
