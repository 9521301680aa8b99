/*
 * Gives each child mesh a LayerMeshComponent and sets its layer identifier from the mesh
 * parameters. GetOrCreateMeshComponent reuses an existing component only when its runtime type is
 * exactly LayerMeshComponent. After the base class has built the materials, the post-material hook
 * copies the "LY" entry into LayerID.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
    class BasicFloor3DPainterEntityMeshDataProcessor : DefaultEntityMeshDataProcessor
    {
        public const string PROCESSOR = "BasicFloor3DPainter";

        public override MeshComponent GetOrCreateMeshComponent(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child)
        {
            LayerMeshComponent meshComponent = child.GetComponent<LayerMeshComponent>();

            // An exact type match is required, so a subclass of LayerMeshComponent is destroyed
            // rather than reused. Destroy is deferred to the end of the frame, so the old and new
            // components both exist until then.
            if (meshComponent != null && meshComponent.GetType().Equals(typeof(LayerMeshComponent)))
            {
                return meshComponent;
            }
            else if (meshComponent != null)
            {
                GameObject.Destroy(meshComponent);
            }
            return child.AddComponent<LayerMeshComponent>();
        }
        protected override void ProcessEntitySpecificMeshParamsPostMaterialCreation(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, MeshComponent meshComponent, MeshRenderer meshRenderer)
        {
            // A missing "LY" entry sets the layer to "Invalid" rather than keeping an earlier
            // value. The cast relies on GetOrCreateMeshComponent having supplied a
            // LayerMeshComponent.
            if (meshParams.ContainsKey("LY"))
            {
                (meshComponent as LayerMeshComponent).LayerID = (string)meshParams["LY"];
            } else {
                (meshComponent as LayerMeshComponent).LayerID = "Invalid";
            }

        }
    }

}
