/*
 * Handles TEXTURE_RES replies: when the message reports that the texture exists, invoke reads its
 * id, mipmap count, size and raw bytes, works out which additional texture slots it applies to,
 * and passes all of it through an AddTextureTask to EntityManager.Instance.addTexture.
 */
using UT = UnityEngine.Assertions.Assert;
using System;
using UnityEngine;
using UnigineApp.Messaging.Command.Invokeable;
using IxvoVo;
using static IxvoVo.EntityManager;

namespace UnigineApp.Messaging.Command.Invokeable
{
    public class TextureResponseCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "TEXTURE_RES";

        public TextureResponseCommandInvocable () : base(TYPE)
		{

		}

        public override void invoke(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args, net.zalvevex.wellania.namedpipe.messaging.message.MessageDataBuilder returned)
		{
            // When EXISTS is false, no other field is read and no task is created, so the response
            // is dropped without any error.
            if (args.getBoolean("EXISTS"))
            {
                long textureId = args.getLong("ID");
                int numMipMaps = args.getInt("MIPMAPS");
                int width = args.getInt("WIDTH");
                int height = args.getInt("HEIGHT");
                byte[] data = args.getBytes("DATA");
                
                bool[] applicableMaps = extractAddtionalTextureTypesParameter(args);

                Execute(new AddTextureTask(textureId, numMipMaps, width, height, data, applicableMaps));
            }
		}

        /// <summary>
        /// Builds one flag per AdditionalTextureType name: TYPES is lower-cased and split on
        /// commas, each piece goes through additionalTextureTypeStringToType, and the enum's
        /// integer value selects the flag to set. Without TYPES the single entry "default" is used.
        /// Pieces are not trimmed, so "a, b" passes " b" with its leading space. Every enum value
        /// used as an index must be below the count of enum names.
        /// </summary>
        internal static bool[] extractAddtionalTextureTypesParameter(net.zalvevex.wellania.namedpipe.messaging.message.MessageData args) {
            string allAdditionalTypes = args.containsString("TYPES") ? args.getString("TYPES").ToLower() : "default";
            string[] allAdditionalTypesSplit = allAdditionalTypes.Split(',');
            bool[] applicableMaps = new bool[Enum.GetNames(typeof(AdditionalTextureType)).Length];
            foreach(string additionalType in allAdditionalTypesSplit) {
                AdditionalTextureType additionalTextureType = additionalTextureTypeStringToType(additionalType);
                applicableMaps[(int)additionalTextureType] = true;
            }
            return applicableMaps;
        }
    }

    class AddTextureTask : AbstractUnityTask
    {
        public long textureId;
        public int numMipMaps;
        public int width;
        public int height;
        public byte[] data;
        public bool[] applicableMaps;

        public AddTextureTask(long textureId, int numMipMaps, int width, int height, byte[] data, bool[] applicableMaps)
        {
            this.textureId = textureId;
            this.numMipMaps = numMipMaps;
            this.width = width;
            this.height = height;
            this.data = data;
            this.applicableMaps = applicableMaps;
        }

        public AddTextureTask()
        {
        }

        public override void Execute()
        {
            EntityManager.Instance.addTexture(textureId, numMipMaps, width, height, data, applicableMaps);
        }
    }
}
