/*
 * Tracks which draggable entity a hand trigger is touching and reports it to
 * UserInteractionManager as the right or left touched object. On enter, it looks at the collider's
 * parent and takes the first EntityComponent found under it. It records that object only if the
 * object also has a DraggableComponent. On exit, the same lookup clears the matching hand's slot
 * only if the slot still points at that object, so touching a second object before leaving the
 * first is not undone by the first exit.
 */
using UnityEngine;

namespace IxvoVo
{
    public class WMRHandCollision:  MonoBehaviour
    {

        /// <summary>
        /// Selects which touched-object slot this hand reads and writes.
        /// </summary>
        public bool IsRightHanded = true;

        void OnTriggerEnter(Collider other) {

            //Getting the parent of the draggable object for hand collision to avoid dragging it
            //Parent is used for generating handles so it doesnt hand draggable components internally.


            Transform draggableParent = other.gameObject.transform.parent;
            if (draggableParent != null)
            {

                // GetComponentsInChildren includes the parent itself, so an EntityComponent on the
                // parent is found first.
                EntityComponent[] entityComponent = draggableParent.GetComponentsInChildren<EntityComponent>();
                if (entityComponent != null && entityComponent.Length > 0)
                {

                    DraggableComponent draggableComponent = entityComponent[0].gameObject.GetComponent<DraggableComponent>();
                    if (draggableComponent != null)
                    {
                        if (IsRightHanded)
                        {
                            UserInteractionManager.Instance.RightTouchedObject = entityComponent[0].gameObject;
                        }
                        else
                        {
                            UserInteractionManager.Instance.LeftTouchedObject = entityComponent[0].gameObject;
                        }
                    }

                }

            }
           

        }
        void OnTriggerExit(Collider other)
        {
            Transform draggableParent = other.gameObject.transform.parent;
            if (draggableParent != null)
            {
                EntityComponent[] entityComponent = draggableParent.GetComponentsInChildren<EntityComponent>();
                if (entityComponent != null && entityComponent.Length > 0)
                {

                    DraggableComponent draggableComponent = entityComponent[0].gameObject.GetComponent<DraggableComponent>();
                    if (draggableComponent != null)
                    {
                        // The slot is compared with this object before clearing, so a newer touch
                        // by the same hand is kept.
                        if (IsRightHanded && UserInteractionManager.Instance.RightTouchedObject == entityComponent[0].gameObject)
                        {
                            UserInteractionManager.Instance.RightTouchedObject = null;
                        }
                        else if (!IsRightHanded && UserInteractionManager.Instance.LeftTouchedObject == entityComponent[0].gameObject)
                        {
                            UserInteractionManager.Instance.LeftTouchedObject = null;
                        }
                    }
                }
            }
        }
    }
}
