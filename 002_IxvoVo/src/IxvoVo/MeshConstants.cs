/*
 * Holds the string keys used to read entries from mesh parameter dictionaries: video, light,
 * chaperone, floor, UV range, avatar, shadow, culling and processor settings.
 * DefaultEntityMeshDataProcessor inherits this class so it can use the keys unqualified.
 */
namespace IxvoVo
{
    public class MeshConstants
    {
        /// <summary>
        /// The fields are static but not readonly or const, so an assignment anywhere changes the
        /// key every lookup uses from then on.
        /// </summary>
        public static string FADE_MAX_DISTANCE = "MP_FMDIST";
        public static string IS_VIDEO = "MP_ISVID";
        public static string VIDEO_NAME = "MP_VIDN";
        public static string IS_GUI_SHAPE = "MP_ISGS";
        public static string U_MIN = "MP_UMN";
        public static string V_MIN = "MP_VMN";
        public static string U_MAX = "MP_UMX";
        public static string V_MAX = "MP_VMX";
        public static string IS_AVATAR_MESH = "MP_ISAVMSH";
        public static string AVATAR_MESH_PART = "MP_AVMSHP";
        public static string LIGHT_BRIGHTNESS = "MP_LB";
        public static string IS_STAGE_CHAPERONE = "MP_ISSTGCH";
        public static string IS_WORLD_CHAPERONE = "MP_ISWRLDCH";
        public static string IS_FLOOR = "MP_ISFLR";
        public static string LIGHT_COLOR_ONLY = "MP_LCONY";
        public static string CHAPERONE_VELOCITY_THRESHOLD = "MP_CHVTHRSH";
        public static string FLOOR_INSIDE = "MP_FLR_IDE";
        public static string LIGHT_PULSATING_PERIOD = "MP_LPP";
        public static string FINISH_TILE_TYPE = "MP_FNTLTYP";
        public static string CAST_SHADOWS = "MP_CS";
        public static string MESH_DATA_PROCESSOR_TYPE = "MP_MSHDTPRTYP";
        /// <summary>
        /// Same text as DefaultEntityProcessor.DEFAULT_PROCESSOR.
        /// </summary>
        public static string DEFAULT_DATA_PROCESSOR = "Default";
        public static string OLD_VIDEO_NAME = "VN";
        public static string OLD_MESH_PARAMS = "MP";
        public static string CULL_MODE = "MP_CULLMODE";
    }
}
