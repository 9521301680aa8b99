/*
 * Sends a PLAYER_STATE command with an identifier, a position and an orientation. The position is
 * converted from meters to inches first, and the orientation is sent as given.
 */
namespace UnigineApp.Messaging.Command.Invoker
{

    using net.zalvevex.wellania.namedpipe.messaging;
    using net.zalvevex.wellania.namedpipe.messaging.connection.transport;
    using net.zalvevex.wellania.namedpipe.messaging.message;
    using net.zalvevex.wellania.namedpipe.messaging.proxy;

    class UpdatePlayerPositionCommandInvoker : AbstractCommandInvoker
    {

        public UpdatePlayerPositionCommandInvoker(MessageService<MessageServiceTransport> messageService) : base(messageService) { }

        public override string getType()
        {
            return "PLAYER_STATE";
        }

        public void updatePosition(string localIpAddress, double[] position, double[] orientation)
        {
            MessageDataBuilder dataBuilder = new MessageDataBuilder();
            dataBuilder.putString("IDENTIFIER", localIpAddress);
            dataBuilder.putDoubleArray("POSITION", convertPositionMetersToInches(position));
            dataBuilder.putDoubleArray("ORIENTATION", orientation);
            this.Proxy.Invoke(dataBuilder.build());
        }

        private double[] convertPositionMetersToInches(double[] position)
        {
            // Scales the first three elements in place by 39.3701 inches per meter, so the
            // caller's array changes too; {1, 2, 0.5} becomes {39.3701, 78.7402, 19.68505}. An
            // array shorter than three throws, and elements past the third are left as they are.
            position[0] *= 39.3701;
            position[1] *= 39.3701;
            position[2] *= 39.3701;
            return position;
        }

    }
}
