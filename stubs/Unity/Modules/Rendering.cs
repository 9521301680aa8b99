// Stand-in for the engine's UnityEngine.Rendering module: the enums the viewer passes to renderers, meshes, probes and settings.
namespace UnityEngine.Rendering
{
    public enum AmbientMode { Skybox = 0, Trilight = 1, Flat = 3 }
    public enum BlendMode { SrcAlpha = 5, OneMinusSrcAlpha = 10 }
    public enum IndexFormat { UInt16, UInt32 }
    public enum ReflectionProbeClearFlags { Skybox = 1, SolidColor = 2 }
    public enum ReflectionProbeMode { Baked, Realtime }
    public enum ReflectionProbeRefreshMode { OnAwake, ViaScripting }
    public enum ReflectionProbeTimeSlicingMode { AllFacesAtOnce, IndividualFaces }
    public enum ShadowCastingMode { Off }
    public enum TextureDimension { Tex2D = 2 }
}
