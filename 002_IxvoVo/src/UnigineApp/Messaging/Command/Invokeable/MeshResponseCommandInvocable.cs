/*
 * Turns a "MESH_RES" message into an AddMeshTask queued with SceneManager.ScheduleTask, and does
 * nothing when "EXISTS" is false. Id, vertices and first UVs are read unconditionally; indices,
 * normals and second UVs are checked first and left null when their keys are absent.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {
    
    public class MeshResponseCommandInvocable : AbstractUnityCommandInvokeable {

        public const string TYPE = "MESH_RES";

        public MeshResponseCommandInvocable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            if(args.getBoolean("EXISTS")) {
                long id = args.getLong("ID");

                float[] verts = args.getFloatArray("V");
                float[] uv1s = args.getFloatArray("UV1");

                int[] indices = null;
                if (args.containsIntArray("I")) {
                    indices = args.getIntArray("I");
                }

                float[] normals = null;
                if (args.containsFloatArray("N")) {
                    normals = args.getFloatArray("N");
                }

                float[] uv2s = null;
                if( args.containsFloatArray( "UV2")) {
                    uv2s = args.getFloatArray( "UV2" );
                }
                // The last argument, meshParams, is null for every mesh built here.
                SceneManager.ScheduleTask(new AddMeshTask(id, verts, indices, normals, uv1s, uv2s, null));
            }
        }
    }
}
