// Stand-in for the engine's animation, audio, particle and 3D-text components: values are kept where the app
// sets them; nothing animates, sounds or emits.
using System;

namespace UnityEngine
{
    public enum AvatarIKGoal { LeftFoot, LeftHand, RightHand }

    public struct AnimatorStateInfo
    {
        /// <summary>
        /// Always false in this stub, while Unity returns true when the current state has that
        /// name, so any check for the current state fails here.
        /// </summary>
        public bool IsName(string name) => false;
    }

    public class Animator : Behaviour
    {
        /// <summary>
        /// This hash is not Unity's, whose StringToHash uses a different function, so ids made here
        /// match only other ids made by this stub.
        /// </summary>
        public static int StringToHash(string name)
        {
            int h = 17;
            foreach (char c in name) h = h * 31 + c;
            return h;
        }
        public void SetTrigger(int id) { }
        public void SetTrigger(string name) { }
        public void ResetTrigger(int id) { }
        public void ResetTrigger(string name) { }
        public void SetInteger(string name, int value) { }
        public void SetIKPositionWeight(AvatarIKGoal goal, float value) { }
        public void SetIKRotationWeight(AvatarIKGoal goal, float value) { }
        public void SetIKPosition(AvatarIKGoal goal, Vector3 position) { }
        public void SetIKRotation(AvatarIKGoal goal, Quaternion rotation) { }
        public void SetLookAtWeight(float weight) { }
        public void SetLookAtPosition(Vector3 position) { }
        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => default;
        public void Play(int stateNameHash, int layer, float normalizedTime) { }
        public void PlayInFixedTime(int stateNameHash, int layer, float fixedTime) { }
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public class AudioClip : Object
    {
        float[] data = new float[0];
        public int samples { get; private set; }
        public int channels { get; private set; }
        public int frequency { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream) =>
            new AudioClip { name = name, samples = lengthSamples, channels = channels, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] samples, int offsetSamples)
        {
            Array.Copy(samples, 0, data, offsetSamples * channels, Math.Min(samples.Length, data.Length - offsetSamples * channels));
            return true;
        }
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip { get; set; }
        public float volume { get; set; } = 1f;
        public bool loop { get; set; }
        public bool spatialize { get; set; }
        public float spatialBlend { get; set; }
        public float minDistance { get; set; } = 1f;
        public float maxDistance { get; set; } = 500f;
        public AudioRolloffMode rolloffMode { get; set; }
        public void Play() { }
        public void Pause() { }
        public void Stop() { }
        public void PlayOneShot(AudioClip clip, float volumeScale) { }
    }

    public enum ParticleSystemShapeType { Sphere, Box, Mesh }

    public class ParticleSystem : Component
    {
        float duration = 5f;
        MinMaxCurve startLifetime = new MinMaxCurve(5f);
        ParticleSystemShapeType shapeType;
        Vector3 shapeScale = Vector3.one;
        Mesh shapeMesh;
        bool shapeEnabled = true;

        public MainModule main => new MainModule(this);
        public ShapeModule shape => new ShapeModule(this);
        public void Play() { }
        public void Stop() { }
        public void Emit(int count) { }

        public struct MinMaxCurve
        {
            public float constant { get; }
            public MinMaxCurve(float constant) { this.constant = constant; }
        }

        public struct MainModule
        {
            readonly ParticleSystem ps;
            internal MainModule(ParticleSystem ps) { this.ps = ps; }
            public float duration { get => ps.duration; set => ps.duration = value; }
            public MinMaxCurve startLifetime { get => ps.startLifetime; set => ps.startLifetime = value; }
        }

        public struct ShapeModule
        {
            readonly ParticleSystem ps;
            internal ShapeModule(ParticleSystem ps) { this.ps = ps; }
            public ParticleSystemShapeType shapeType { get => ps.shapeType; set => ps.shapeType = value; }
            public Vector3 scale { get => ps.shapeScale; set => ps.shapeScale = value; }
            public Mesh mesh { get => ps.shapeMesh; set => ps.shapeMesh = value; }
            public bool enabled { get => ps.shapeEnabled; set => ps.shapeEnabled = value; }
        }
    }

    public enum TextAnchor { UpperLeft, UpperCenter, MiddleLeft, MiddleCenter, LowerCenter }
    public enum FontStyle { Normal, Bold }

    public class TextMesh : Component
    {
        public string text { get; set; }
        public TextAnchor anchor { get; set; }
        public float characterSize { get; set; } = 1f;
        public FontStyle fontStyle { get; set; }
        public Color color { get; set; } = Color.white;
        public int fontSize { get; set; }
    }
}
