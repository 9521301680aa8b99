/*
 * Three serializable data holders for season state, sun and moon light-shaft switches, and two
 * particle-cloud layers; they only carry values and have no behaviour.
 */
using UnityEngine;

[System.Serializable]
public class EnviroSeasons
{
    public enum Seasons
    {
        Spring,
        Summer,
        Autumn,
        Winter,
    }

    [Tooltip("When enabled the system will change seasons automaticly when enough days passed.")]
    public bool calcSeasons;
    [Tooltip("The current season.")]
    public Seasons currentSeasons;

    /// <summary>
    /// Hidden from the Inspector but still serialized, being public.
    /// </summary>
    [HideInInspector]
    public Seasons lastSeason;
}

[System.Serializable]
public class EnviroLightshafts
{
    [Tooltip("Use light shafts?")]
    public bool sunLightShafts = true;

    public bool moonLightShafts = true;
}

[System.Serializable]
public class EnviroParticleCloud
{
    /// <summary>
    /// Each layer pairs a particle system with its material.
    /// </summary>
    public ParticleSystem layer1System;
    public Material layer1Material;

    public ParticleSystem layer2System;
    public Material layer2Material;
}
