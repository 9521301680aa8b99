// Stand-in for the engine's post-processing packages (PostProcessing v1 and v2): the effect settings keep their values,
// nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine.PostProcessing
{
    public class PostProcessingBehaviour : MonoBehaviour
    {
        public PostProcessingProfile profile;
    }

    public class PostProcessingProfile : Object
    {
        public ColorGradingModel colorGrading = new ColorGradingModel();
    }

    [Serializable]
    public class ColorGradingModel
    {
        public bool enabled;
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    public class ParameterOverride<T>
    {
        public bool overrideState;
        public T value;
        public void Override(T x) { overrideState = true; value = x; }
        public static implicit operator T(ParameterOverride<T> p) => p.value;
    }

    public class BoolParameter : ParameterOverride<bool> { }
    public class FloatParameter : ParameterOverride<float> { }
    public class ColorParameter : ParameterOverride<Color> { }
    public class AmbientOcclusionQualityParameter : ParameterOverride<AmbientOcclusionQuality> { }

    public enum AmbientOcclusionQuality { Lowest, Low, Medium, High, Ultra }

    public class PostProcessEffectSettings : Object
    {
        public BoolParameter enabled = new BoolParameter();
    }

    public class AmbientOcclusion : PostProcessEffectSettings { public AmbientOcclusionQualityParameter quality = new AmbientOcclusionQualityParameter(); }
    public class Bloom : PostProcessEffectSettings { }
    public class Vignette : PostProcessEffectSettings { }
    public class ScreenSpaceReflections : PostProcessEffectSettings { }
    public class DepthOfField : PostProcessEffectSettings
    {
        public FloatParameter focusDistance = new FloatParameter();
        public FloatParameter focalLength = new FloatParameter();
    }
    public class ColorGrading : PostProcessEffectSettings
    {
        public ColorParameter colorFilter = new ColorParameter();
        public FloatParameter contrast = new FloatParameter();
        public FloatParameter saturation = new FloatParameter();
    }

    public class PostProcessProfile : Object
    {
        readonly List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();
        /// <summary>
        /// A setting that is missing is created and added here. PostProcessing v2 instead returns
        /// null and leaves the profile unchanged.
        /// </summary>
        public T GetSetting<T>() where T : PostProcessEffectSettings, new()
        {
            foreach (var s in settings) if (s is T t) return t;
            var n = new T();
            settings.Add(n);
            return n;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile profile { get; set; } = new PostProcessProfile();
    }

    public class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing }
        public Antialiasing antialiasingMode;
        public LayerMask volumeLayer;
    }
}
