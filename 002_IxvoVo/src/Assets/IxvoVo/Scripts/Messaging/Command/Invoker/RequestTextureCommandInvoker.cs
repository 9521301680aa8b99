using System;
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging;
using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
using net.zalvevex.wellania.namedpipe.messaging.message;
using net.zalvevex.wellania.namedpipe.messaging.proxy;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invoker {
    /// <summary>
    /// This class allows a message to be sent to request a specific texture bundle with the
    /// analyzed types.
    /// 
    /// Whether or not the invoker is synchronous or asynchronous can be determined at run time
    /// by adjusting the constructor param.
    /// </summary>
    internal class RequestTextureCommandInvoker : AbstractCommandInvoker {
        public RequestTextureCommandInvoker(MessageService<MessageServiceTransport> messageService, bool responseRequired) : base(messageService, responseRequired) {
            if(responseRequired == true) {
                Debug.Log("Texture will be fetched synchronously");
            }
            else {
                Debug.Log("Texture will be fetched asynchronously");
            }
        }

        /// <summary>
        /// Called to request a texture based on its textureId.
        /// </summary>
        /// <param name="textureId">The id of the texture being requested</param>
        public void requestTexture(long textureId) {
            try {
                // build message
                MessageDataBuilder builder = new MessageDataBuilder();
                builder.putLong("ID", textureId);
                // The value returned when no response is required is never read, because
                // ResponseRequired is checked first.
                MessageData response = Proxy.Invoke(builder.build());

                // check request/actions
                if (ResponseRequired == true && response.getBoolean("EXISTS") == true) {
                    // extract response message
                    int numMipmaps = response.getInt("MIPMAPS");
                    int width = response.getInt("WIDTH");
                    int height = response.getInt("HEIGHT");
                    byte[] data = response.getBytes("DATA");
                    // The additional texture types are read with the same helper used for pushed
                    // texture replies, so both paths decode them the same way.
                    bool[] additionalTextureTypes = TextureResponseCommandInvocable.extractAddtionalTextureTypesParameter(response);

                    // post to addtexturetask that deals with this
                    Debug.Log("Received texture " + textureId);
                    // The texture is built later by a scheduled task, not on the thread that
                    // received the reply.
                    SceneManager.ScheduleTask(new AddTextureTask(textureId, numMipmaps, width, height, data, additionalTextureTypes));
                }
            }
            catch(Exception e) {
                Debug.LogError("Error requesting texture: " + e.Message + Environment.NewLine + e.StackTrace);
            }
        }

        /// <inheritdoc />
        public override string getType() {
            return "REQUEST_TEXTURE";
        }
    }
}
