using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Quad tree over the floor plane (x, z of the light's local position) holding the lights that
    /// cast shadows, so the lights nearest a point can be found without testing every light. A
    /// cell splits into four once it holds more than MAX_LIGHTS_PER_CELL lights.
    /// </summary>
    public class QuadTreeCell
    {
        private const int MAX_LIGHTS_PER_CELL = 8;
        private const int MAX_DEPTH = 8;

        private Vector2 min;
        private Vector2 size;
        private int depth;
        private QuadTreeCell[] children;
        private List<EntityManager.IceLight> lights = new List<EntityManager.IceLight>();

        public QuadTreeCell(QuadTreeCell parent, Vector2 min, Vector2 size, int depth, int index)
        {
            this.min = min;
            this.size = size;
            this.depth = depth;
        }

        private static Vector3 positionOf(EntityManager.IceLight iceLight)
        {
            return iceLight.light != null ? iceLight.light.transform.localPosition : Vector3.zero;
        }

        private int childIndexFor(Vector3 position)
        {
            int i = position.x >= min.x + size.x / 2 ? 1 : 0;
            return i + (position.z >= min.y + size.y / 2 ? 2 : 0);
        }

        /// <summary>
        /// Lights outside the root's area stay in the root.
        /// </summary>
        internal void insert(EntityManager.IceLight iceLight)
        {
            Vector3 p = positionOf(iceLight);
            bool inside = p.x >= min.x && p.x < min.x + size.x && p.z >= min.y && p.z < min.y + size.y;
            if (children != null && inside)
            {
                children[childIndexFor(p)].insert(iceLight);
                return;
            }
            lights.Add(iceLight);
            iceLight.cell = this;
            if (children == null && lights.Count > MAX_LIGHTS_PER_CELL && depth < MAX_DEPTH)
            {
                Vector2 half = size / 2;
                children = new QuadTreeCell[4];
                for (int i = 0; i < 4; i++)
                {
                    children[i] = new QuadTreeCell(this, min + new Vector2((i & 1) * half.x, (i >> 1) * half.y), half, depth + 1, i);
                }
                List<EntityManager.IceLight> held = lights;
                lights = new List<EntityManager.IceLight>();
                foreach (EntityManager.IceLight l in held)
                {
                    insert(l);
                }
            }
        }

        internal void remove(EntityManager.IceLight iceLight)
        {
            lights.Remove(iceLight);
        }

        /// <summary>
        /// Fills closestLights (sorted nearest first) with the lights of this cell and its
        /// children; a cell farther from the point than the maxLights-th light found so far is
        /// skipped.
        /// </summary>
        internal void updateShadowsOnLights(SortedValuesList<EntityManager.IceLight> closestLights, int maxLights, Vector3 point)
        {
            foreach (EntityManager.IceLight l in lights)
            {
                if (l.light == null)
                {
                    continue;
                }
                l.distanceToCam = Vector3.Distance(positionOf(l), point);
                closestLights.Add(l);
            }
            if (children == null)
            {
                return;
            }
            foreach (QuadTreeCell child in children)
            {
                float dx = Mathf.Max(Mathf.Max(child.min.x - point.x, 0), point.x - (child.min.x + child.size.x));
                float dz = Mathf.Max(Mathf.Max(child.min.y - point.z, 0), point.z - (child.min.y + child.size.y));
                if (closestLights.Count >= maxLights && Mathf.Sqrt(dx * dx + dz * dz) > closestLights[maxLights - 1].distanceToCam)
                {
                    continue;
                }
                child.updateShadowsOnLights(closestLights, maxLights, point);
            }
        }
    }
}
