/*
 * Makes a game object's entity component a LayerOnMeshEntityComponent. An existing one is kept
 * only when its exact type matches; otherwise it is destroyed and a new one added. ProcessEntity
 * is inherited unchanged.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace IxvoVo
{
    class DefaultLayerOnMeshEntityProcessor : DefaultEntityProcessor
    {
        public const string PROCESSOR = "DefaultLayerOnMeshProcessor";
        public override EntityComponent GetOrCreateEntityComponent(GameObject gameObject)
        {
            LayerOnMeshEntityComponent entityComponent = gameObject.GetComponent<LayerOnMeshEntityComponent>();

            if (entityComponent != null && entityComponent.GetType().Equals(typeof(LayerOnMeshEntityComponent)))
            {
                return entityComponent;
            }
            else if (entityComponent != null)
            {
                GameObject.Destroy(entityComponent);
            }
            return gameObject.AddComponent<LayerOnMeshEntityComponent>();
        }
    }
}
