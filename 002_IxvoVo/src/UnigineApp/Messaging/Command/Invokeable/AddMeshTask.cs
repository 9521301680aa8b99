/*
 * Holds one mesh's id, vertex, index, normal, two texture-coordinate arrays and a parameter array,
 * and on Execute passes them all, in that order and unchanged, to EntityManager.Instance.addMesh.
 */
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable {

    internal class AddMeshTask : AbstractUnityTask {

        public long meshId;
        public float[] verts;
        public int[] indices;
        public float[] normals;
        public float[] texCoords;
        public float[] texCoords2;
        public double[] meshParams;

        public AddMeshTask(long meshId, float[] verts, int[] indices, float[] normals, float[] texCoords, float[] texCoords2, double[] meshParams) {
            this.meshId = meshId;
            this.verts = verts;
            this.indices = indices;
            this.normals = normals;
            this.texCoords = texCoords;
            this.texCoords2 = texCoords2;
            this.meshParams = meshParams;
        }
        /// <summary>
        /// Leaves every field at its default: meshId 0 and all arrays null.
        /// </summary>
        public AddMeshTask() { }

        public override void Execute() {
            EntityManager.Instance.addMesh(meshId, verts, indices, normals, texCoords, texCoords2, meshParams);
        }
    }
}
