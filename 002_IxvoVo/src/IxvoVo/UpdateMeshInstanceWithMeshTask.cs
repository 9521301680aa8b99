/*
 * A deferred Unity task that assigns a mesh to a mesh instance GameObject while holding the entity
 * and mesh locks, and adds colliders only when that assignment succeeds.
 */
using UnigineApp;
using UnityEngine;

namespace IxvoVo
{
    internal class UpdateMeshInstanceWithMeshTask : AbstractUnityTask
    {
        long meshId;
        GameObject meshInstance;

        public UpdateMeshInstanceWithMeshTask(long meshId, GameObject meshInstance)
        {
            this.meshId = meshId;
            this.meshInstance = meshInstance;
        }
        public override void Execute()
        {
            // Both collections stay locked across the assignment and the collider step. Any other
            // code taking both locks should use the same Entities-then-Meshes order, or two
            // threads could deadlock.
            lock (EntityManager.Instance.Entities)
            {
                lock (EntityManager.Instance.Meshes)
                {
                    if (EntityManager.Instance.assignMeshToMeshInstance(meshId, meshInstance))
                    {
                        EntityManager.Instance.addCollidersToMeshInstance(meshInstance);
                    }
                    else
                    {
                        // Unity's overloaded null test is also true for a destroyed GameObject, so
                        // a destroyed instance is logged without its name being read.
                        Debug.Log("Failed to assign mesh " + meshId + " to mesh Instance " + (meshInstance != null ? meshInstance.name : "destroyed instance."));
                    }
                }
            }
        }
    }
}
