// Stand-in for the engine's renderers: materials, enabled state and world bounds from the mesh and transform;
// nothing is drawn.
using System;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        bool owned;

        public bool enabled { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; }
        public bool receiveShadows { get; set; } = true;

        public Material[] sharedMaterials { get => (Material[])shared.Clone(); set { shared = value == null ? new Material[0] : (Material[])value.Clone(); owned = false; } }
        public Material sharedMaterial
        {
            get => shared.Length > 0 ? shared[0] : null;
            set { if (shared.Length == 0) shared = new Material[1]; shared[0] = value; }
        }

        // The first read gives this renderer its own copies, as the engine does.
        public Material[] materials
        {
            get
            {
                if (!owned)
                {
                    if (shared.Length == 0) shared = new Material[1];
                    for (int i = 0; i < shared.Length; i++) shared[i] = shared[i] == null ? new Material((Shader)null) : new Material(shared[i]);
                    owned = true;
                }
                return (Material[])shared.Clone();
            }
            set { sharedMaterials = value; owned = true; }
        }
        public Material material { get => materials[0]; set { sharedMaterial = value; owned = true; } }

        internal virtual Mesh BoundsMesh => GetComponent<MeshFilter>()?.sharedMesh;
        public Bounds bounds
        {
            get
            {
                Mesh m = BoundsMesh;
                return m == null ? new Bounds(transform.position, Vector3.zero) : Geometry.ToWorld(transform, m.bounds.center, m.bounds.size);
            }
        }
    }

    public class MeshRenderer : Renderer { }

    public class SkinnedMeshRenderer : Renderer
    {
        float[] weights = new float[0];
        public Mesh sharedMesh { get; set; }
        public Bounds localBounds => sharedMesh == null ? new Bounds(Vector3.zero, Vector3.zero) : sharedMesh.bounds;
        internal override Mesh BoundsMesh => sharedMesh;
        /// <summary>
        /// The weights are stored, but nothing reads them: the mesh and its bounds never change
        /// with them, unlike Unity, which blends the mesh.
        /// </summary>
        public void SetBlendShapeWeight(int index, float value)
        {
            if (index >= weights.Length) Array.Resize(ref weights, index + 1);
            weights[index] = value;
        }
    }

    public class LineRenderer : Renderer
    {
        Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPosition(int index, Vector3 position) => positions[index] = position;
        public float startWidth { get; set; } = 1;
        public float endWidth { get; set; } = 1;
        public Color startColor { get; set; } = Color.white;
        public Color endColor { get; set; } = Color.white;
    }
}
