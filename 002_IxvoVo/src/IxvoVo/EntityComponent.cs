
/*
 * Holds identity, layer and render data for a loaded entity and tracks whether its child meshes
 * have arrived. hasAllMeshes counts child mesh filters that have vertices and are not queued for
 * destruction. clear resets that state and queues the children for destruction. UpdateTransparency
 * hides the whole entity, shows it with opaque materials, or fades it, depending on the layer
 * value. Subclasses override UpdateTransparency and the empty AddAutoLODs and ModifyMesh hooks,
 * and enabling or disabling the object toggles any occlusion objects it holds.
 */
using UnityEngine;

namespace IxvoVo
{
    public class EntityComponent : MonoBehaviour
    {
        /// <summary>
        /// -1 means the expected mesh count is unknown. Once receivedMeshes is set, hasAllMeshes
        /// treats that case as complete.
        /// </summary>
        internal int numberOfMeshes = -1;
        internal bool receivedMeshes = false;

        public long Id { get; internal set; }
        public int LightMask { get; internal set; }
        public string LayerID { get; internal set; }
        public RenderMode RenderMode { get; internal set; }
        public string Class { get; internal set; }
        public long ParentGroupId { get; internal set; }

        // occlusion parameters
        private RT.Occludee m_Occludee = null;
        private RT.Occluder m_Occluder = null;
        public bool isOccludee = false;
        public bool isOccluder = false;
        private static int countOccludee;
        private static int countOccluder;

        // optional animation data
        public bool hasIceMatrix = false;
        public bool icePositionSuperceded = false; // to allow a Handle to override mesh.position
        public Vector3 icePosition;
        public Quaternion iceRotation;
        public Vector3 iceScale;

        public void setupOcclusion(bool isOccludeeOnly)
        {
        }


		private void OnEnable()
		{
            enable();
		}

		private void enable()
		{
			if (m_Occludee != null)
			{
				m_Occludee.Enable();
			}

			if (m_Occluder != null)
			{
				m_Occluder.Enable();
			}
		}

        private void OnDisable()
		{
			if (m_Occludee != null)
			{
				m_Occludee.Disable();
			}

			if (m_Occluder != null)
			{
				m_Occluder.Disable();
			}
		}

        internal bool hasAllMeshes()
        {
            // This passes when meshes were reported received or when none are expected. A count of
            // 0 then always succeeds, because any filter count is at least 0.
            if (receivedMeshes || numberOfMeshes == 0)
            {
                if (numberOfMeshes == -1)
                {
                    return true;
                }
                else
                {
                    // check this thing
                    MeshFilter[] filters = GetComponentsInChildren<MeshFilter>();
                    int filterCnt = 0;
                    if (filters != null)
                    {
                        for (int i = 0; i < filters.Length; ++i)
                        {
                            // Filters already queued for destruction, such as children left over
                            // from clear, are not counted, so stale children cannot satisfy the
                            // count.
                            if (filters[i] != null &&
                                !EntityManager.Instance.IsMarkedForDestruction(filters[i].gameObject) &&
                                filters[i].sharedMesh != null)
                            {
                                Vector3[] vertices = filters[i].sharedMesh.vertices;
                                if (vertices != null && vertices.Length > 0)
                                {
                                    filterCnt++;
                                }
                            }
                        }
                    }
                    
                    // For example, numberOfMeshes 3 with two filled filters and one empty mesh
                    // gives filterCnt 2, so this returns false until the third mesh has vertices.
                    if (filterCnt >= numberOfMeshes)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public virtual void UpdateTransparency(string layerId, float newTransparencyValue)
        {
            // Only an entity whose LayerID matches reacts. A value of 1 or more hides it, 0 or
            // less restores opaque materials, and a value in between, such as 0.4, is applied to
            // every child MeshRenderer.
            if (this != null && gameObject != null && layerId.Equals(LayerID))
            {
                if (newTransparencyValue >= 1)
                {
                    gameObject.SetActive(false);
                    return;
                }
                else if (newTransparencyValue <= 0)
                {
                    gameObject.SetActive(true);
                    MeshUtilities.SwitchToOpaqueMaterials(gameObject);
                    return;
                }
                else
                {
                    gameObject.SetActive(true);
                }
                MeshRenderer[] meshRenderers = GetComponentsInChildren<MeshRenderer>();
                foreach (MeshRenderer meshRenderer in meshRenderers)
                {
                    MeshUtilities.UpdateTransparencyForMesh(meshRenderer, newTransparencyValue);
                }
           }
        }

        /// <summary>
        /// Children are queued through EntityManager rather than destroyed here. Together with the
        /// reset counters, this puts the entity back in the waiting-for-meshes state.
        /// </summary>
        internal void clear()
        {
            receivedMeshes = false;
            numberOfMeshes = -1;

            if (gameObject != null)
            {
                foreach (Transform child in gameObject.transform)
                {
                    if (child != null && child.gameObject != null)
                    {
                        EntityManager.Instance.MarkForDestruction(child.gameObject);
                    }
                }
            }

        }

        /// <summary>
        /// Empty in this base class; subclasses may override it.
        /// </summary>
        internal virtual void AddAutoLODs(long meshId, GameObject meshInstance)
        {

        }

        /// <summary>
        /// Empty here; TileEntityComponent overrides it to add UVs.
        /// </summary>
        internal virtual void ModifyMesh(GameObject meshInstance)
        {

        }
    }
}
