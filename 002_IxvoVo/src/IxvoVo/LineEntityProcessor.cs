/*
 * Ensures a game object carries a LineEntityComponent, reusing it or destroying and replacing it,
 * while keeping the inherited empty ProcessEntity.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using System;
using UnityEngine;

namespace IxvoVo
{
    class LineEntityProcessor : DefaultEntityProcessor
    {
        public const String LINE_ENTITY_PROCESSOR = "LineProcessor";
        public override EntityComponent GetOrCreateEntityComponent(GameObject gameObject)
        {
            LineEntityComponent entityComponent = gameObject.GetComponent<LineEntityComponent>();

            // Reuse is decided by the component's own Class value rather than GetType(), so
            // whatever Class returns determines whether the component survives.
            if (entityComponent != null && entityComponent.Class.Equals(typeof(LineEntityComponent)))
            {
                return entityComponent;
            }
            else if (entityComponent != null)
            {
                GameObject.Destroy(entityComponent);
            }
            return gameObject.AddComponent<LineEntityComponent>();
        }
    }
}
