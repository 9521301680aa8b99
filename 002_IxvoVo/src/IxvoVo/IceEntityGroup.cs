/*
 * Keeps a set of entity objects under one parent game object so they can be moved, measured and
 * highlighted together. AddChildEntity records each entity by its Id, stamps it with the group id
 * and reparents it under the group object. ChildDestroyed drops that record. originalPosition is
 * taken at construction and retaken by UpdatePosition. SetHighlighted(true) swaps each renderer's
 * shared materials for the highlight material and saves the old arrays, and SetHighlighted(false)
 * puts them back. Destroy restores the materials before destroying the group object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// The parent object that holds the entities sharing one group id (GID), so they move as one.
    /// originalPosition is where a drag of the group starts from.
    /// </summary>
    public class IceEntityGroup
    {
        public long groupId;
        public GameObject groupGameObject;
        public Vector3 originalPosition;
        private Material highlightMaterial;
        private Dictionary<long, EntityComponent> children = new Dictionary<long, EntityComponent>();
        /// <summary>
        /// Each highlighted renderer mapped to the shared materials it had before, so
        /// SetHighlighted(false) can restore them.
        /// </summary>
        private Dictionary<Renderer, Material[]> highlightedRenderers = new Dictionary<Renderer, Material[]>();

        public IceEntityGroup(long groupId, GameObject groupGameObject, Material highlightMaterial)
        {
            this.groupId = groupId;
            this.groupGameObject = groupGameObject;
            this.highlightMaterial = highlightMaterial;
            originalPosition = groupGameObject.transform.position;
        }

        public int ChildCount { get { return children.Count; } }

        public void AddChildEntity(EntityComponent entity)
        {
            children[entity.Id] = entity;
            entity.ParentGroupId = groupId;
            // With worldPositionStays false the entity keeps its local position values, so it is
            // placed relative to the group's origin instead of keeping its world placement.
            entity.transform.SetParent(groupGameObject.transform, false);
        }

        public void ChildDestroyed(long id)
        {
            children.Remove(id);
        }

        public void UpdatePosition()
        {
            originalPosition = groupGameObject.transform.position;
        }

        /// <summary>
        /// Distance from the point to the nearest point of the group's renderers' bounds, or to
        /// the group's origin when it has no renderers.
        /// </summary>
        public float GetDistanceFrom(Vector3 point)
        {
            Renderer[] renderers = groupGameObject.GetComponentsInChildren<Renderer>();
            if (renderers.Length == 0)
            {
                return Vector3.Distance(point, groupGameObject.transform.position);
            }
            // The union starts from the first renderer's bounds, not an empty Bounds, so the world
            // origin is never pulled into it.
            Bounds bounds = renderers[0].bounds;
            foreach (Renderer r in renderers)
            {
                bounds.Encapsulate(r.bounds);
            }
            // SqrDistance is zero for a point inside the bounds, so any point within the group
            // gives 0.
            return Mathf.Sqrt(bounds.SqrDistance(point));
        }

        public void SetHighlighted(bool highlighted)
        {
            // With no highlight material a true call does nothing, and it does not fall through to
            // the restore branch.
            if (highlighted && highlightMaterial != null)
            {
                foreach (Renderer r in groupGameObject.GetComponentsInChildren<Renderer>())
                {
                    // A renderer that is already highlighted is skipped, so a second true call
                    // cannot overwrite its saved materials with the highlight ones.
                    if (!highlightedRenderers.ContainsKey(r))
                    {
                        highlightedRenderers.Add(r, r.sharedMaterials);
                        Material[] mats = new Material[r.sharedMaterials.Length];
                        for (int i = 0; i < mats.Length; i++)
                        {
                            mats[i] = highlightMaterial;
                        }
                        r.sharedMaterials = mats;
                    }
                }
            }
            else if (!highlighted)
            {
                foreach (KeyValuePair<Renderer, Material[]> pair in highlightedRenderers)
                {
                    // Renderers destroyed since they were highlighted compare equal to null in
                    // Unity and are skipped.
                    if (pair.Key != null)
                    {
                        pair.Key.sharedMaterials = pair.Value;
                    }
                }
                highlightedRenderers.Clear();
            }
        }

        public void Destroy()
        {
            SetHighlighted(false);
            children.Clear();
            Object.Destroy(groupGameObject);
        }
    }
}
