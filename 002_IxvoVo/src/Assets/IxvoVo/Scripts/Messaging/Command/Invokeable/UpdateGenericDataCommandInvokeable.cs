/*
 * Handles UPD_GEN_DAT messages, which carry either a typed node parameter or a plain string key
 * and value. When the message has an int under "T", that int selects the value type, an int array
 * under "P" addresses the parameter, and a typed UpdateNodeParameterTask is created. Otherwise "K"
 * and "V" go to UpdateGenericDataTask, which calls EntityManager.updateGenericData.
 */
using System;
using UnigineApp;
using UnigineApp.Messaging.Command.Invokeable;
using net.zalvevex.wellania.namedpipe.messaging.message;
using IxvoVo;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class UpdateGenericDataCommandInvokeable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "UPD_GEN_DAT";
        private const string MSG_KEY = "K";
        private const string MSG_VALUE = "V";
        private const string MSG_TYPE = "T";
        private const string MSG_KEY_PAIR = "P";

        /// <summary>
        /// Declaration order fixes the codes sent in messages: 0 is STRING, 1 BOOLEAN, 2 DOUBLE and
        /// 3 DOUBLEARRAY, so reordering the members changes how incoming messages are read.
        /// </summary>
        public enum GenericDataParameterType
        {
            STRING, BOOLEAN, DOUBLE, DOUBLEARRAY
        }

        public UpdateGenericDataCommandInvokeable() : base(TYPE)
        {
        }


        public override void invoke(MessageData args, MessageDataBuilder returned)
        {

            if (args.containsInt(MSG_TYPE))
            {
                int type = args.getInt(MSG_TYPE);
                // The int is used as an index into the enum's values, so a code of 2 yields
                // DOUBLE. A code outside 0 to 3 makes GetValue throw IndexOutOfRangeException.
                GenericDataParameterType typeEnum = (GenericDataParameterType)Enum.GetValues(GenericDataParameterType.STRING.GetType()).GetValue(type);

                // Only the first two entries of P are used, as the two ids given to
                // UpdateNodeParameterTask, so the array needs at least two entries.
                int[] keys = args.getIntArray(MSG_KEY_PAIR);

                switch (typeEnum)
                {
                    case GenericDataParameterType.BOOLEAN:
                        bool vBool = args.getBoolean(MSG_VALUE);
                        // Booleans are sent on as doubles: 1 for true and 0 for false.
                        Execute(new UnigineApp.Messaging.Command.Invokeable.UpdateNodeParameterTask(keys[0], keys[1], vBool == true ? 1d : 0d));
                        break;
                    case GenericDataParameterType.DOUBLE:
                        double vDouble = args.getDouble(MSG_VALUE);
                        Execute(new UnigineApp.Messaging.Command.Invokeable.UpdateNodeParameterTask(keys[0], keys[1], vDouble));
                        break;
                    case GenericDataParameterType.DOUBLEARRAY:
                        double[] doubleArray = args.getDoubleArray(MSG_VALUE);
                        Execute(new UnigineApp.Messaging.Command.Invokeable.UpdateNodeParameterTask(keys[0], keys[1], doubleArray));
                        break;
                    case GenericDataParameterType.STRING:
                        string value = args.getString(MSG_VALUE);
                        Execute(new UnigineApp.Messaging.Command.Invokeable.UpdateNodeParameterTask(keys[0], keys[1], value));
                        break;
                    default:
                        break;
                }

            }
            else
            {
                string key = args.getString(MSG_KEY);
                string value = args.getString(MSG_VALUE);

                Execute(new UpdateGenericDataTask(key, value));
            }
        }

    }

    public class UpdateGenericDataTask : AbstractUnityTask
    {
        string key;
        string value;
        public UpdateGenericDataTask(string key, string value)
        {
            this.key = key;
            this.value = value;
        }


        public override void Execute()
        {
            EntityManager.Instance.updateGenericData(key, value);
        }
    }
}
