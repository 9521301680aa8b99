/*
 * Stores the nine date, time, offset and location values that
 * SetSunTimeAndPositionCommandInvokeable reads, in the same order as its SunPosition call. Only
 * the nine-argument constructor is declared, so every instance gets all of its fields from the
 * caller, with hours, minutes and seconds kept as doubles.
 */
namespace UnigineApp.Messaging.Command.Invokeable {

    public class SetSunTimeAndPositionTask : AbstractUnityTask {

        public int year;
        public int month;
        public int day;

        public double hours;
        public double minutes;
        public double seconds;
        public double gmtOffset;

        public double latitude;
        public double longitude;

        //Time and Latitude/Longitude of the position of the sun in the sky
        public SetSunTimeAndPositionTask(int year, int month, int day, 
                                         double hours, double minutes, double seconds, double gmtOffset,
                                         double latitude, double longitude) {
            this.year = year;
            this.month = month;
            this.day = day;

            this.hours = hours;
            this.minutes = minutes;
            this.seconds = seconds;
            this.gmtOffset = gmtOffset;

            this.latitude = latitude;
            this.longitude = longitude;
        }

        public override void Execute() {

        }
    }
}
