/*
 * Handles UP_ENT_MESH: invoke reads the fixed mesh fields (entity id, mesh id, optional mesh
 * index, transform matrix, optional color, material, texture id, geometry classes and an optional
 * additional-texture list), then copies every other value in the message, of any type, into a
 * string-keyed meshParams dictionary. Everything goes into an UpdateEntityWithMeshTask, whose
 * Execute hands the fields unchanged to EntityManager.Instance.UpdateEntityWithMesh. The static
 * ids set decides which keys count as fixed fields and are kept out of meshParams.
 */
using UT = UnityEngine.Assertions.Assert;
using System;
using System.Collections.Generic;
using System.Linq;
using UnigineApp.Messaging.Command.Invokeable;
using NPMessageData = net.zalvevex.wellania.namedpipe.messaging.message.MessageData;
using NPMessageDataBuilder = net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder;
using UnityEngine;
using IxvoVo;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class UpdateEntityWithMeshCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UP_ENT_MESH";

        public UpdateEntityWithMeshCommandInvokeable() : base(TYPE)
        {

        }
        /// <summary>
        /// Keys excluded from meshParams; all of them except T2 are read explicitly in invoke. A
        /// newly read key belongs here as well, or it will also appear as a mesh parameter.
        /// </summary>
        private readonly static string[] ids =
        {
            "CID",
            "ID",
            "H",
            "MI",
            "M",
            "C",
            "MAT",
            "T",
            "T2",
            "GC",
            "AT"
        };

        private readonly static HashSet<string> idsToIgnoreInMeshParams = new HashSet<string>(ids);

        public override void invoke(NPMessageData args, NPMessageDataBuilder returned)
        {
            callId = args.getLong("CID");
            long id = args.getLong("ID");
            long meshId = args.getLong("H");
            // MI falls back to 0 when absent and a missing C leaves color null, whereas the other
            // fixed keys are read unconditionally.
            int meshIndex =  args.containsInt("MI") ? args.getInt("MI") : 0;
            float[] matrix = args.getFloatArray("M");
            float[] color = null;
            if (args.containsFloatArray("C"))
            {
                color = args.getFloatArray("C");
            }
            string material = args.getString("MAT");
            long texture = args.getLong("T");
			string geometryClasses = args.getString("GC");
            // AT is lower-cased when present and null otherwise.
            string additionalTextures = args.containsString("AT") ? args.getString("AT").ToLower() : null;

            // Each typed collection from the message is merged in turn. Keys are not separated by
            // type, so if the same key appeared under two types the second Dictionary.Add would
            // throw ArgumentException. Example: a message with only the fixed keys plus a float
            // "S" yields meshParams containing just S and its value.
            Dictionary<string, object> meshParams = new Dictionary<string, object>();
            AddToMeshParams(meshParams, args.getAllBooleanArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllBooleans(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllIntArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllInts(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllFloatArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllFloats(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllDoubleArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllDoubles(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllLongArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllLongs(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllStringArrays(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllStrings(), idsToIgnoreInMeshParams);
            AddToMeshParams(meshParams, args.getAllBytes(), idsToIgnoreInMeshParams);
            // With timing statistics on, the receive time is added under MSG_RCV_T as an
            // HH:mm:ss.fff string; a message that already carries MSG_RCV_T would make this Add
            // throw.
            if (EntityManager.recordMessageTimingStatistics)
            {
                meshParams.Add("MSG_RCV_T", System.DateTime.Now.ToString("HH:mm:ss.fff"));
            }

            Execute(new UpdateEntityWithMeshTask(id, meshId, meshIndex, matrix, color, material, texture, additionalTextures, geometryClasses, meshParams));
        }

        /// <summary>
        /// Copies each pair whose key is not in the ignore set, boxing its value to object; a null
        /// collection is skipped and contributes nothing.
        /// </summary>
        private void AddToMeshParams<T>(Dictionary<string, object> meshParams, IEnumerable<KeyValuePair<string, T>> enumerable, HashSet<string> idsToIgnoreInMeshParams)
        {
            if (enumerable != null)
            {
                foreach (KeyValuePair<string, T> array in enumerable)
                {
                    if (!idsToIgnoreInMeshParams.Contains(array.Key))
                    {
                        meshParams.Add(array.Key, array.Value);
                    }
                }
            }
        }

      const byte BOOL_DATA_TYPE = 0;
      const byte DOUBLE_DATA_TYPE = 1;
      const byte FLOAT_DATA_TYPE = 2;
      const byte INT_DATA_TYPE = 3;
      const byte LONG_DATA_TYPE = 4;
      const byte STRING_DATA_TYPE = 5;
      const byte BOOLARRAY_DATA_TYPE = 6;
      const byte DOUBLEARRAY_DATA_TYPE = 7;
      const byte FLOATARRAY_DATA_TYPE = 8;
      const byte INTARRAY_DATA_TYPE = 9;
      const byte LONGARRAY_DATA_TYPE = 10;
      const byte STRINGARRAY_DATA_TYPE = 11;
      const byte BYTEARRAY_DATA_TYPE = 12;
    }

    public class UpdateEntityWithMeshTask : AbstractUnityTask
    {
        public long id;
        public long meshId;
        public int meshIndex;
        public float[] matrix;
        public float[] color;
        public string material;
        public long textureId;
        public string geometryClasses;
        public Dictionary<string, object> meshParams;
        public string additionalTextures;

		/// <summary>
		/// The argument order differs from the field order: additionalTextures comes before
		/// geometryClasses, matching both the call in invoke and the EntityManager call in Execute.
		/// </summary>
		public UpdateEntityWithMeshTask(long id, long meshId, int meshIndex, float[] matrix, float[] color, string material, long textureId, string additionalTextures, string geometryClasses, Dictionary<string, object> meshParams)
		{
            this.id = id;
            this.meshId = meshId;
            this.meshIndex = meshIndex;
            this.matrix = matrix;
            this.color = color;
            this.material = material;
            this.textureId = textureId;
            this.geometryClasses = geometryClasses;
            this.meshParams = meshParams;
            this.additionalTextures = additionalTextures;
        }

        public UpdateEntityWithMeshTask()
        {
        }

        public override void Execute()
        {
		    EntityManager.Instance.UpdateEntityWithMesh(id, meshId, meshIndex, matrix, color, material, textureId, additionalTextures, geometryClasses, meshParams);
        }
    }
}
