/*
 * Ensures a game object's entity component is exactly a TileEntityComponent, destroying and
 * replacing any other, while ProcessEntity stays the inherited empty one.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace IxvoVo
{
    class TileEntityProcessor : DefaultEntityProcessor
    {
        /// <summary>
        /// Same text as TileEntityMeshDataProcessor.PROCESSOR.
        /// </summary>
        public const string PROCESSOR = "ELNEMEXTile";
        public override EntityComponent GetOrCreateEntityComponent(GameObject gameObject)
        {
            EntityComponent entityComponent = gameObject.GetComponent<EntityComponent>();

            // Looks up any EntityComponent, so a plain or other derived component is found here
            // and destroyed before a tile component is added.
            if (entityComponent != null && entityComponent.GetType().Equals(typeof(TileEntityComponent)))
            {
                return entityComponent;
            }
            else if (entityComponent != null)
            {
                GameObject.Destroy(entityComponent);
            }
            return gameObject.AddComponent<TileEntityComponent>();
        }
    }
}
