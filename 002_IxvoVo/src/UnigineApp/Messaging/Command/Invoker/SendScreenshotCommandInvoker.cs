/*
 * Copies a scheduled screenshot's render texture into a readable texture, encodes it as JPEG and
 * sends the bytes with the given id in an SND_SCR command. The screenshot's textures are released
 * and destroyed along the way.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using UnityEngine;
    using IxvoVo;
    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class SendScreenshotCommandInvoker : AbstractCommandInvoker
    {

        public SendScreenshotCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "SND_SCR";
        }

        public void sendScreenshot(long id, ScreenshotManager.ScheduledScreenshot ss)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putLong("ID", id);
            Texture2D imageTexture2d = new Texture2D(ss.image.width, ss.image.height);
            // ReadPixels copies from the active RenderTexture, so the screenshot's texture must be
            // made active before the read.
            RenderTexture.active = ss.image;
            imageTexture2d.ReadPixels(new Rect(0, 0, ss.image.width, ss.image.height), 0, 0);
            //imageTexture2d is now a copy of RenderTexture that is readable 
            imageTexture2d.Apply();

            byte[] imageData = imageTexture2d.EncodeToJPG();
            // Both the readback texture and the screenshot's render texture are destroyed below,
            // so the ScheduledScreenshot cannot be reused after this call.
            UnityEngine.Object.Destroy(imageTexture2d);
            // Unbinds the render texture before it is released.
            RenderTexture.active = null;
            ss.image.Release();
            UnityEngine.Object.Destroy(ss.image);
            // Each byte is widened to an int in the range 0 to 255, so 255 stays 255 and never
            // turns negative; the payload goes out as an int array.
            int[] intArray = new int[imageData.Length];
            for (int i = 0; i < intArray.Length; i++) intArray[i] = imageData[i];
            dataBuilder.putIntArray("D", intArray);
            Debug.Log("Calling Invoke for " + this.GetType());
            this.Proxy.Invoke(dataBuilder.build());
        }

    }

}
