// Stand-in for the Enviro sky and weather system (global namespace): the sky is not rendered and no weather
// presets are loaded.
using System.Collections.Generic;
using UnityEngine;

public class EnviroTime
{
    public enum TimeProgressMode { None }
    public float Latitude;
    public float Longitude;
    public int utcOffset;
}

public class EnviroWeatherPreset : Object { }

public class EnviroSky : MonoBehaviour
{
    public GameObject Player;
    public Camera PlayerCamera;
    public bool singlePassVR;
}

public class EnviroAdditionalCamera : MonoBehaviour { }

public class EnviroSkyMgr : MonoBehaviour
{
    public enum EnviroSkyVersion { LIGHT, HD }

    public static EnviroSkyMgr instance;

    public EnviroSky enviroHDInstance;
    public EnviroSkyVersion currentEnviroSkyVersion = EnviroSkyVersion.HD;
    public EnviroTime Time = new EnviroTime();
    public bool useVolumeLighting, useVolumeClouds, useDistanceBlur;
    public float ambientAudioVolume;

    void Awake() { instance = this; }

    public void ActivateHDInstance() { if (enviroHDInstance != null) currentEnviroSkyVersion = EnviroSkyVersion.HD; }
    public void DeactivateHDInstance() { currentEnviroSkyVersion = EnviroSkyVersion.LIGHT; }
    public void SetAutoWeatherUpdates(bool enabled) { }
    /// <summary>
    /// The body is empty, so the sky's time never changes here. Enviro itself sets the date and
    /// time of day from these arguments.
    /// </summary>
    public void SetTime(int year, int dayOfYear, int hour, int minute, int second) { }
    public void SetTimeProgress(EnviroTime.TimeProgressMode mode) { }
    public List<EnviroWeatherPreset> GetCurrentWeatherPresetList() { return new List<EnviroWeatherPreset>(); }
    public void ChangeWeather(EnviroWeatherPreset preset) { }
}

public class EnviroInterior : MonoBehaviour
{
    public enum ZoneTriggerType { Zone }
    public ZoneTriggerType zoneTriggerType;
    public bool weatherEffects, ambientAudio, weatherAudio;
    public float ambientVolume, weatherVolume;

    public void Enter() { }
    public void Exit() { }
}
