/*
 * Gives tile meshes their own cached materials. The pre-material hook appends "_Tile" to both
 * material keys, so tiles never share cache entries with ordinary meshes. CreateMaterial builds
 * the usual material, then swaps in the tile shader and sets the outline flag from settings.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using System.Collections.Generic;
using UnityEngine;


namespace IxvoVo
{
    class TileEntityMeshDataProcessor : DefaultEntityMeshDataProcessor
    {
        public const string PROCESSOR = "ELNEMEXTile";

        protected override void ProcessEntitySpecificMeshParamsPreMaterialCreation(Dictionary<string, object> meshParams, EntityComponent entity, GameObject child, MeshComponent meshComponent, MeshRenderer meshRenderer)
        {
            meshComponent.materialKey += "_Tile";
            meshComponent.classicMaterialKey += "_Tile";
        }
        protected override void CreateMaterial(string material, Dictionary<string, object> meshParams, MeshRenderer mr, bool isEmissive, Color albedo, string materialKey, bool reveal, Dictionary<EntityManager.AdditionalTextureType, EntityManager.AdditionalTextureTransferData> additionalTexturesData)
        {
            base.CreateMaterial(material, meshParams, mr, isEmissive, albedo, materialKey, reveal, additionalTexturesData);

            // Changes the shared material that base.CreateMaterial has just cached, so the cached
            // opaque material carries the tile shader. The translucent copy was made before this
            // and keeps the loaded shader.
            mr.sharedMaterial.shader = EntityManager.Instance.TileShader;
            // The setting is read only when the material is first created: 1 turns the outline on,
            // 0 turns it off.
            mr.sharedMaterial.SetFloat("_OutlineEffectOn", Settings.EnhanceTileReveals ? 1.0f : 0f);
        }
    }
}
