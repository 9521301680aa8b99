/*
 * Reads a name string and x, y and z floats from a "SET_ICE_LOC" message and executes a
 * SetIceWorldLocationTask with them, keeping the coordinates in the order received with no axis
 * remapping.
 */
using System;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetIceWorldLocationCommandInvokeable : AbstractUnityCommandInvokeable {
        
        public const string TYPE = "SET_ICE_LOC";

        public SetIceWorldLocationCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {
            String name = args.getString("N");
            float x = args.getFloat("X");
            float y = args.getFloat("Y");
            float z = args.getFloat("Z");

            Execute(new SetIceWorldLocationTask(name, x, y, z));
        }
    }
}
