/*
 * String constants shared by tweakers. They name the messages that create and destroy tweaker tool
 * sets or give their type, and the notice that one was created. They also give an identifier for
 * each client type, plus names for transform updates, their data field and the transform widget
 * object.
 */
namespace IxvoVo.Tweakers {
	/// <summary>
	/// Constants that can be used with all type of tweakers
	/// </summary>
	class TweakerConstants {
		
		public const string TWEAKER_TOOLSET_CREATE     = "TweakerToolSet_Create";
		public const string TWEAKER_TOOLSET_DESTROY    = "TweakerToolSet_Destroy";
		public const string TWEAKER_TOOLSET_TYPE       = "TweakerToolSet_Type";

		public const string TWEAKER_TOOLSET_CREATED    = "TweakerToolSet_Created";

		public const string CLIENT_TYPE_2D             = "Client_ICE2D";
		public const string CLIENT_TYPE_3D             = "Client_ZENBEVIO";
		public const string CLIENT_TYPE_CAD            = "Client_ICEcad";
		public const string CLIENT_TYPE_SCAPES         = "Client_ICEscapes";
		public const string CLIENT_TYPE_IXVOVO     = "Client_IxvoVo";
		
		public const string MSG_UPDATE_TRANSFORM       = "UpdateTransform";
		public const string DATA_TRANSFORM				= "transform";
		public const string OBJECT_TRANSFORM_WIDGET	    = "TransformWidget";
		
    }
}
