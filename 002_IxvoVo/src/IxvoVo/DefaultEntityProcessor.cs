/*
 * Supplies the plain EntityComponent for a game object and a ProcessEntity step that ignores the
 * message. Subclasses override GetOrCreateEntityComponent to require their own component type,
 * replacing any component whose exact type differs.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnityEngine;

namespace IxvoVo
{
    class DefaultEntityProcessor : EntityManager.EntityProcessor
    {
        public const string DEFAULT_PROCESSOR = "Default";

        public virtual EntityComponent GetOrCreateEntityComponent(GameObject gameObject)
        {
            EntityComponent entityComponent = gameObject.GetComponent<EntityComponent>();

            // Exact type check: a derived component is destroyed at the end of the frame and a
            // fresh EntityComponent is added.
            if (entityComponent != null && entityComponent.GetType().Equals(typeof(EntityComponent)))
            {
                return entityComponent;
            }
            else if (entityComponent != null)
            {
                GameObject.Destroy(entityComponent);
            }
            return gameObject.AddComponent<EntityComponent>();
        }

        public void ProcessEntity(EntityComponent entity, MessageData msg)
        {
        }



    }
}
