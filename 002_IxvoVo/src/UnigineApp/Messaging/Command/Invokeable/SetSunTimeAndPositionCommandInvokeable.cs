/*
 * Reads a date, a time of day, a GMT offset and a latitude and longitude from a "SET_SUN" message.
 * It passes them straight to SunPosition.Instance.setSunTimeAndPosition inside invoke, without
 * wrapping them in a SetSunTimeAndPositionTask. The arguments follow the order in which the values
 * are read.
 */
using IxvoVo;
using net.zalvevex.wellania.namedpipe.messaging.message;

namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetSunTimeAndPositionCommandInvokeable : AbstractUnityCommandInvokeable {

        public const string TYPE = "SET_SUN";

        public SetSunTimeAndPositionCommandInvokeable() : base(TYPE) { }

        public override void invoke(MessageData args, MessageDataBuilder returned) {

            //Time
            int year = args.getInt("Y");
            int month = args.getInt("M");
            int day = args.getInt("D");
            double hours = args.getDouble("H");
            double minutes = args.getDouble("M");
            double seconds = args.getDouble("S");
            double gmtOffset = args.getDouble("G");

            //Location
            double latitude = args.getDouble("LAT");
            double longitude = args.getDouble("LONG");

            SunPosition.Instance.setSunTimeAndPosition( year,  month,  day, hours,  minutes,  seconds, gmtOffset, latitude, longitude);
        }
    }
}
