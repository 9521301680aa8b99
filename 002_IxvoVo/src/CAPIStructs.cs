/*
 * Enums, structs and delegates that describe data exchanged with a native avatar API through
 * interop marshalling. C# structs default to sequential layout, so the order and size of every
 * field here define the native memory layout. Fixed arrays are inlined with ByValArray, and native
 * pointers stay as IntPtr. Many enums end in a Count member whose value equals the number of
 * members before it.
 */
using UnityEngine;
using System;
using System.Runtime.InteropServices;

#region enum
public enum ovrAvatarMessageType
{
	AvatarSpecification,
	AssetLoaded,
	/// <summary>
	/// Count is 2 here; inserting a message type above it raises it.
	/// </summary>
	Count
}

public enum ovrAvatarRenderPartType
{
	SkinnedMeshRender,
	SkinnedMeshRenderPBS,
	ProjectorRender,
	SkinnedMeshRenderPBS_V2,
	/// <summary>
	/// Count = 4, one past SkinnedMeshRenderPBS_V2.
	/// </summary>
	Count
}

public enum ovrAvatarMaterialLayerBlendMode
{
	Add,
	Multiply,
	Count
}

public enum ovrAvatarMaterialLayerSampleMode
{
	Color,
	Texture,
	TextureSingleChannel,
	Parallax,
	Count
}

public enum ovrAvatarMaterialMaskType
{
	None,
	Positional,
	ViewReflection,
	Fresnel,
	Pulse,
	Count
}

public enum ovrAvatarTextureFormat
{
	RGB24,
	DXT1,
	DXT5,
	ASTC_RGB_6x6,
	ASTC_RGB_6x6_MIPMAPS,
	Count
}

public enum ovrAvatarBodyPartType
{
	Body,
	Clothing,
	Eyewear,
	Hair,
	Beard,
	Count
}

/// <summary>
/// Bit 0x8 is left undefined between Base and BodyTilt, and All = -1 sets every bit of the int,
/// including bits that no member names.
/// </summary>
[Flags]
public enum ovrAvatarCapabilities
{
	Body 		= 0x00000001,
	Hands 		= 0x00000002,
	Base 		= 0x00000004,
	BodyTilt    = 0x00000010,
	Expressive  = 0x00000020,
	All = -1
}

public enum ovrAvatarControllerType
{
	Touch		= 0,
	Malibu		= 1,
	Go          = 2,
	Quest       = 3,
	Count		= 4
}

public enum ovrAvatarAssetType
{
	Mesh,
	Texture,
	Pose,
	Material,
	CombinedMesh,
	PBSMaterial,
	FailedLoad,
	Count,
}

/// <summary>
/// Only 1, 3 and 5 are defined; casting 2 or 4 produces an unnamed value.
/// </summary>
public enum ovrAvatarAssetLevelOfDetail
{
	Lowest = 1,
	Medium = 3,
	Highest = 5,
}

/// <summary>
/// Three = 4 and Joystick = 8, so all four buttons together make 15.
/// </summary>
[Flags]
public enum ovrAvatarButton { One = 0x00000001, Two = 0x00000002, Three = 0x00000004, Joystick = 0x00000008 };

/// <summary>
/// 0x20 is skipped between Index and Pointing, so Pointing is 0x40 rather than the next bit.
/// </summary>
[Flags]
public enum ovrAvatarTouch { One = 0x00000001, Two = 0x00000002, Joystick = 0x00000004, ThumbRest = 0x00000008, Index = 0x00000010, Pointing = 0x00000040, ThumbUp = 0x00000080 };

[Flags]
public enum ovrAvatarVisibilityFlags
{
	FirstPerson = 1,
	ThirdPerson = 2,
	SelfOccluding = 4
}

public enum ovrAvatarHandGesture
{
	Default,
	GripSphere,
	GripCube,
	Count,
}

/// <summary>
/// Implicit numbering continues from Unknown = -1, so One = 0 and Two = 1, and a zeroed value reads
/// as One rather than Unknown.
/// </summary>
public enum ovrAvatarLookAndFeelVersion
{
	Unknown = -1,
	One,
	Two,
}

public enum ovrAvatarLightType
{
	Point,
	Direction,
	Spot,
	Count
}

public enum ovrAvatarGazeTargetType
{
	AvatarHead,
	AvatarHand,
	Object,
	ObjectStatic,
	Count,
}

/// <summary>
/// The uint backing lets Any = ~0u set all 32 bits, while GazeTarget is bit 0 with value 1.
/// </summary>
[Flags]
public enum ovrAvatarDebugContext : uint
{
	None = 0x00,
	GazeTarget = 1 << 0,
	Any = ~0u,
}

/// <summary>
/// Explicit values fix each level's number from 0 to 8, so reordering the members does not change
/// what is marshalled.
/// </summary>
public enum ovrAvatarLogLevel
{
	Unknown = 0,
	Default = 1,
	Verbose = 2,
	Debug = 3,
	Info = 4,
	Warn = 5,
	Error = 6,
	Fatal = 7,
	Silent = 8,
}
#endregion

#region struct
[StructLayout( LayoutKind.Sequential )]
public struct ovrAvatarMessage_AvatarSpecification
{
	public System.IntPtr avatarSpec;
	public ulong oculusUserID;
}

[StructLayout( LayoutKind.Sequential )]
public struct ovrAvatarMessage_AssetLoaded
{
	public ulong assetID;
	public System.IntPtr asset;
}

/// <summary>
/// Each of the three arrays marshals as exactly 64 inline elements, so the native struct always
/// carries 64 slots, whatever jointCount holds.
/// </summary>
public struct ovrAvatarSkinnedMeshPose
{
	public UInt32 jointCount;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 64 )]
	public ovrAvatarTransform[] jointTransform;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 64 )]
	public int[] jointParents;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 64 )]
	public System.IntPtr[] jointNames;
};

public struct ovrAvatarRenderPart_SkinnedMeshRender
{
	public ovrAvatarTransform localTransform;
	public ovrAvatarVisibilityFlags visibilityMask;
	public ulong meshAssetID;
	public ovrAvatarMaterialState materialState;
	public ovrAvatarSkinnedMeshPose skinnedPose;
};

/// <summary>
/// Holds albedo and surface texture asset IDs where the other skinned variants hold a material
/// state struct.
/// </summary>
public struct ovrAvatarRenderPart_SkinnedMeshRenderPBS
{
	public ovrAvatarTransform localTransform;
	public ovrAvatarVisibilityFlags visibilityMask;
	public ulong meshAssetID;
	public ulong albedoTextureAssetID;
	public ulong surfaceTextureAssetID;
	public ovrAvatarSkinnedMeshPose skinnedPose;
};


public struct ovrAvatarRenderPart_SkinnedMeshRenderPBS_V2
{
	public ovrAvatarTransform localTransform;
	public ovrAvatarVisibilityFlags visibilityMask;
	public ulong meshAssetID;
	public ovrAvatarPBSMaterialState materialState;
	public ovrAvatarSkinnedMeshPose skinnedPose;
};

/// <summary>
/// Holds two UInt32 indices and a material state in place of a mesh asset ID and pose.
/// </summary>
public struct ovrAvatarRenderPart_ProjectorRender
{
	public ovrAvatarTransform localTransform;
	public UInt32 componentIndex;
	public UInt32 renderPartIndex;
	public ovrAvatarMaterialState materialState;
}

public struct ovrAvatarBaseComponent
{
	public Vector3 basePosition;
	public System.IntPtr renderComponent;
}

public struct ovrAvatarBodyComponent
{
	public ovrAvatarTransform leftEyeTransform;
	public ovrAvatarTransform rightEyeTransform;
	public ovrAvatarTransform centerEyeTransform;
	public System.IntPtr renderComponent;
}

public struct ovrAvatarControllerComponent
{
	public ovrAvatarHandInputState inputState;
	public System.IntPtr renderComponent;
}

[StructLayout( LayoutKind.Sequential )]
public struct ovrAvatarHandComponent
{
	public ovrAvatarHandInputState inputState;
	public System.IntPtr renderComponent;
};

[StructLayout( LayoutKind.Sequential )]
public struct ovrAvatarComponent
{
	public ovrAvatarTransform transform;
	public UInt32 renderPartCount;
	public System.IntPtr renderParts;
    /// <summary>
    /// LPStr marshals the string as a pointer to a null-terminated ANSI string.
    /// </summary>
    [MarshalAs(UnmanagedType.LPStr)]
    public String name;
}

public struct ovrAvatarMeshAssetData
{
	public UInt32 vertexCount;
	public System.IntPtr vertexBuffer;
	public UInt32 indexCount;
	public System.IntPtr indexBuffer;
	public ovrAvatarSkinnedMeshPose skinnedBindPose;
}

public struct ovrAvatarMeshAssetDataV2
{
	public UInt32 vertexCount;
	public System.IntPtr vertexBuffer;
	public UInt32 indexCount;
	public System.IntPtr indexBuffer;
	public ovrAvatarSkinnedMeshPose skinnedBindPose;
}

/// <summary>
/// textureDataSize is 64-bit, while the sizes and the mip count are 32-bit.
/// </summary>
public struct ovrAvatarTextureAssetData
{
	public ovrAvatarTextureFormat format;
	public UInt32 sizeX;
	public UInt32 sizeY;
	public UInt32 mipCount;
	public UInt64 textureDataSize;
	public System.IntPtr textureData;
}

/// <summary>
/// Three float-only Unity value types laid end to end: 12 + 16 + 12 = 40 bytes.
/// </summary>
public struct ovrAvatarTransform
{
	public Vector3 position;
	public Quaternion orientation;
	public Vector3 scale;
}

public struct ovrAvatarHandInputState
{
	public ovrAvatarTransform transform;
	public ovrAvatarButton buttonMask;
	public ovrAvatarTouch touchMask;
	public float joystickX;
	public float joystickY;
	public float indexTrigger;
	public float handTrigger;
	/// <summary>
	/// I1 marshals the bool as one byte, where the default bool marshalling would use four.
	/// </summary>
	[MarshalAs( UnmanagedType.I1 )]
	public bool isActive; // sets whether or not hand is active
}

// It is significantly cheaper to marshal a struct of floats than struct of structs that contain floats.
public struct ovrAvatarBlendShapeParams
{
	/// <summary>
	/// The 64-float array is inlined right after the count, adding 256 bytes.
	/// </summary>
	public UInt32 blendShapeParamCount;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 64 )]
	public float[] blendShapeParams;
};

// It is significantly cheaper to marshal a struct of floats than struct of structs that contain floats.
public struct ovrAvatarBlendVertex
{
	/// <summary>
	/// Position, normal and tangent as nine floats, 36 bytes per vertex.
	/// </summary>
	public float x;
	public float y;
	public float z;
	public float nx;
	public float ny;
	public float nz;
	public float tx;
	public float ty;
	public float tz;
};

public struct ovrAvatarVisemes
{
	public UInt32 visemeParamCount;
	/// <summary>
	/// Exactly 32 floats are inlined, whatever visemeParamCount holds.
	/// </summary>
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 32 )]
	public float[] visemeParams;
};

public struct ovrAvatarDebugTransform
{
	public ovrAvatarTransform transform;
	public ovrAvatarDebugContext context;
	public IntPtr text;
}

public struct ovrAvatarDebugLine
{
	public Vector3 startPoint;
	public Vector3 endPoint;
	/// <summary>
	/// color is a Vector3, so it carries no alpha channel.
	/// </summary>
	public Vector3 color;
	public ovrAvatarDebugContext context;
	public IntPtr text;
}

public struct ovrAvatarGazeTarget
{
	public uint id;
	public Vector3 worldPosition;
	public ovrAvatarGazeTargetType type;
};

public struct ovrAvatarGazeTargets
{
	public uint targetCount;
	/// <summary>
	/// Each target is 4 + 12 + 4 = 20 bytes, so the 128 inlined targets take 2560 bytes.
	/// </summary>
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 128 )]
	public ovrAvatarGazeTarget[] targets;
};

public struct ovrAvatarLight
{
	public uint id;
	public ovrAvatarLightType type;
	public float intensity;
	public Vector3 worldDirection;
	public Vector3 worldPosition;
	public float range;
	public float spotAngleDeg;
}

public struct ovrAvatarLights
{
	public float ambientIntensity;
	public uint lightCount;
	/// <summary>
	/// Each light is 4 + 4 + 4 + 12 + 12 + 4 + 4 = 44 bytes, so the 16 inlined lights take 704
	/// bytes.
	/// </summary>
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
	public ovrAvatarLight[] lights;
}

public struct ovrAvatarMeshVertex
{
	/// <summary>
	/// Twelve floats, four blend-index bytes and four weights make 48 + 4 + 16 = 68 bytes per
	/// vertex when marshalled.
	/// </summary>
	public float x;
	public float y;
	public float z;
	
	public float nx;
	public float ny;
	public float nz;

	public float tx;
	public float ty;
	public float tz;
	public float tw;

	public float u;
	public float v;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
	public Byte[] blendIndices;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
	public float[] blendWeights;
};

public struct ovrAvatarMeshVertexV2
{
	/// <summary>
	/// Adds r, g, b and a floats between the UVs and the blend data, making 84 bytes per vertex, so
	/// this layout cannot be read with ovrAvatarMeshVertex.
	/// </summary>
	public float x;
	public float y;
	public float z;

	public float nx;
	public float ny;
	public float nz;

	public float tx;
	public float ty;
	public float tz;
	public float tw;

	public float u;
	public float v;

	public float r;
	public float g;
	public float b;
	public float a;

	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
	public Byte[] blendIndices;
	[MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
	public float[] blendWeights;
};
#endregion

#region delegate
/// <summary>
/// The first callback receives a managed asset object, and the other two receive raw pointers.
/// </summary>
public delegate void assetLoadedCallback( OvrAvatarAsset asset );
public delegate void combinedMeshLoadedCallback( IntPtr asset );
public delegate void specificationCallback( IntPtr specification  );
#endregion
