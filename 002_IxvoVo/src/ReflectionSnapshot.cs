using UnityEngine.Audio;

/// <summary>
/// Pairs an AudioMixerSnapshot with a fadeTime value; copying the struct still refers to the same
/// snapshot object.
/// </summary>
public struct ReflectionSnapshot
{
    public AudioMixerSnapshot mixerSnapshot;
    public float fadeTime;
}
