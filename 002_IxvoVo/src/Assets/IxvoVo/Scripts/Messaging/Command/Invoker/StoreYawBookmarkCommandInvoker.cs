using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// Allows a message to be sent to perform command associated with storing a yaw bookmark on the server side.
    /// </summary>
    internal class StoreYawBookmarkCommandInvoker : AbstractCommandInvoker {
        
        public StoreYawBookmarkCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService, true) { }

        /// <inheritdoc />
        public override string getType() {
            return "STORE_YAWBOOKMARK";
        }

        /// <summary>
        /// Sends the supplied bookmark name, pitch and texture to the server.
        /// </summary>
        /// <param name="name">The name of the bookmark.</param>
        /// <param name="pitchAngle">The angle tilted down to recall to.</param>
        /// <param name="texture">The texture to store with the bookmark.</param>
        public void storeYawBookmark(string name, float pitchAngle, Texture2D texture) {
            MessageDataBuilder builder = new MessageDataBuilder();
            builder.putString("NAME", name);
            builder.putFloat("PITCH", pitchAngle);
            // EXISTS, MIPMAPS, WIDTH, HEIGHT and DATA use the same keys that are read from texture
            // replies, so the server can store the bookmark image in that layout.
            builder.putBoolean("EXISTS", true);
            builder.putInt("MIPMAPS", texture.mipmapCount);
            builder.putInt("WIDTH", texture.width);
            builder.putInt("HEIGHT", texture.height);
            // GetRawTextureData needs a texture that the CPU can read, and a null texture throws
            // before anything is sent.
            byte[] data = texture.GetRawTextureData();
            builder.putBytes("DATA", data);
            // The invoker is built to need a response, but the reply is not used here.
            Proxy.Invoke(builder.build());
        }
    }
}
