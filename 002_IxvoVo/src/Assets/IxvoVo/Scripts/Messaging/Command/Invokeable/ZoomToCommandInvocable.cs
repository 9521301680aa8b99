/*
 * Decodes a "ZOOM_TO" message into a ZoomToEntitySettings and queues a ZoomToTask with it. Lengths
 * arrive in inches and are scaled by INCHES_TO_METERS, while the flight time and look direction
 * stay unscaled. The z axis of the centre and of the look vector is negated before the settings
 * are built.
 */
using net.zalvevex.wellania.namedpipe.messaging.message;
using UnigineApp.Messaging.Command.Invokeable;
using Assets.IxvoVo.Scripts.Utilities;
using AldeVan;

namespace Assets.IxvoVo.Scripts.Messaging.Command.Invokeable
{
    public class ZoomToCommandInvocable : AbstractUnityCommandInvokeable
    {
        public const string TYPE = "ZOOM_TO";

        private const string BOUNDS_CENTER_KEY      = "center";
        private const string BOUNDS_SIZE_KEY        = "size";
        private const string LOOK_VECTOR_KEY        = "look";
        private const string ENDING_HEIGHT_KEY      = "endHeight";
        private const string FLIGHT_HEIGHT_KEY      = "midHeight";
        private const string FLIGHT_TIME_KEY        = "time";
        private const string SIDE_BUMP_KEY          = "bump";
        private const string MIN_VIEW_DISTANCE_KEY  = "minDist";
        private const string ROTATE_CAMERA_KEY      = "rot";

        public ZoomToCommandInvocable() : base(TYPE)
        {
        }

        public override void invoke(MessageData args, MessageDataBuilder returned)
        {
            float[] centerArray         = args.getFloatArray(BOUNDS_CENTER_KEY);
            float[] sizeArray           = args.getFloatArray(BOUNDS_SIZE_KEY);
            float[] lookVectorArray     = args.getFloatArray(LOOK_VECTOR_KEY);
            // The heights, bump and minimum distance are scaled; the flight time is not, because
            // it is read later as milliseconds.
            float endingHeight          = args.getFloat(ENDING_HEIGHT_KEY) * ConversionUtilities.INCHES_TO_METERS;
            float flightHeight          = args.getFloat(FLIGHT_HEIGHT_KEY) * ConversionUtilities.INCHES_TO_METERS;
            float flightTime            = args.getFloat(FLIGHT_TIME_KEY);
            float sideBump              = args.getFloat(SIDE_BUMP_KEY) * ConversionUtilities.INCHES_TO_METERS;
            float minimumViewDistance   = args.getFloat(MIN_VIEW_DISTANCE_KEY) * ConversionUtilities.INCHES_TO_METERS;
            bool rotateCamera           = args.getBoolean(ROTATE_CAMERA_KEY);

            // The loop length comes from centerArray, so sizeArray must be at least as long. The
            // look vector is left unscaled because only its direction is used.
            for(int i = 0; i < centerArray.Length; i++)
            {
                centerArray[i] *= ConversionUtilities.INCHES_TO_METERS;
                sizeArray[i] *= ConversionUtilities.INCHES_TO_METERS;
            }

            // Only positions and directions flip z, so a look of (0,0,1) becomes (0,0,-1). The
            // size stays positive because it is a magnitude.
            centerArray[2] *= -1.0f;
            lookVectorArray[2] *= -1.0f;

            Execute(new ZoomToTask(new ZoomToEntitySettings(centerArray, sizeArray, lookVectorArray, endingHeight, flightHeight, flightTime, sideBump, minimumViewDistance, rotateCamera)));
        }
    }
}
