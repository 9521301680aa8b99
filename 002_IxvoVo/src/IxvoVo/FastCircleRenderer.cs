/*
 * Keeps a list of circle primitives and, each time one is added, replaces the attached
 * MeshFilter's mesh with a new one sized at four vertices per center across all stored primitives.
 * Start and Update are empty, so the mesh changes only through AddCirclePrimitive.
 */
using System.Collections.Generic;
using UnityEngine;



namespace IxvoVo
{
    public class FastCircleRenderer : MonoBehaviour
    {
        public Material CircleMaterial;
        private List<CirclePrimitive> circlePrimitives = new List<CirclePrimitive>();
        private Dictionary<int, Material> materialDictionary = new Dictionary<int, Material>();

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }

        internal void AddCirclePrimitive(CirclePrimitive primitive)
        {
            circlePrimitives.Add(primitive);

            int sum = 0;
            foreach(CirclePrimitive c in circlePrimitives)
            {
                sum += c.centers.Count;
            }

            GetComponent<MeshFilter>().mesh = new Mesh();
            Mesh mesh = GetComponent<MeshFilter>().mesh;
            mesh.name = "CirclePlanes";

            // Example: two primitives with 3 and 5 centers give a sum of 8 and 32 vertices.
            mesh.vertices = new Vector3[sum * 4];

        }
    }
}
