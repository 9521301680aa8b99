/*
 * Audio hub reached through a static Instance: it plays effect clips chosen by enum, decodes WAV
 * or MP3 bytes into a looping background track on the main camera, and each LateUpdate decides
 * whether scene audio should be on. That switch acts only on a change or forced refresh, then
 * updates lighting, scape audio sources and an interior effect.
 */
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

public class SoundManager : MonoBehaviour {

    /// <summary>
    /// Each value's number is its index into clips, so this order must match the Add calls in
    /// Awake.
    /// </summary>
    public enum ClipChoice {

        Apply1,
        Apply2,
        Error,
        Hover,
        Woosh,
        Woosh2,
        SlidingDoorOpen,
        SlidingDoorClose,
        LeafWall,
        SitStand,
        CurtainsOpenClose,
        HospitalBedRaiseLower,
        SwingAir
    }

    public static SoundManager Instance;

    // IceEscape preset Audio Clips //
    public AudioClip Apply1;
    public AudioClip Apply2;
    public AudioClip Error;
    public AudioClip Hover;
    public AudioClip Woosh;
    public AudioClip Woosh2;
    public AudioClip SlidingDoorOpen;
    public AudioClip SlidingDoorClose;
    public AudioClip LeafWall;
    public AudioClip SitStand;
    public AudioClip CurtainsOpenClose;
    public AudioClip HospitalBedRaiseLower;
    public AudioClip SwingAir;

    /// <summary>
    /// Filled once in Awake from the inspector fields; an unassigned field still takes its slot as
    /// null, keeping indices aligned.
    /// </summary>
    private List<AudioClip> clips = new List<AudioClip>();

    private AudioSource musicPlayer = null;
    /// <summary>
    /// Kept even while no player exists, so a player created later starts silent if muted.
    /// </summary>
    bool isBackgroundMusicMuted   = false;

    void Awake() {   
        Instance = this;
        clips.Add(Apply1);
        clips.Add(Apply2);
        clips.Add(Error);
        clips.Add(Hover);
        clips.Add(Woosh);
        clips.Add(Woosh2);
        clips.Add(SlidingDoorOpen);
        clips.Add(SlidingDoorClose);
        clips.Add(LeafWall);
        clips.Add(SitStand);
        clips.Add(CurtainsOpenClose);
        clips.Add(HospitalBedRaiseLower);
        clips.Add(SwingAir);
    }

    private bool _enableSound = true;
    
    public void playClip(AudioSource source, ClipChoice clipChoice, float volume = 0.1f) {
        if (source == null) {
            return;
        }
        // The enum is cast to its index, e.g. Hover is 3 and plays the fourth clip; playClipSoftly
        // uses 0.025 instead of 0.1.
        source.PlayOneShot(clips[(int)clipChoice], volume);
    }

    public void playClipSoftly(AudioSource source, ClipChoice clipChoice) {
        playClip(source, clipChoice, 0.025f);
    }

    // sets background music track to be played- to actually play, call PlayBackgroundMusic()
    public void SetBackgroundMusic(string filename, byte[] data) {
        // if the music player is null, create one
        if (musicPlayer == null) {
            // Uses the main camera's AudioSource, adding one if absent, so the player exists only
            // after the first SetBackgroundMusic call.
            GameObject xrPlayer = ClientChooser.getMainCamera();
            musicPlayer = xrPlayer.GetComponent<AudioSource>();
            if (musicPlayer == null) {
                musicPlayer = xrPlayer.AddComponent<AudioSource>();
            }
            musicPlayer.loop = true;
            if (isBackgroundMusicMuted) {
                musicPlayer.volume = 0;
            }
        }
        // destroy last track, if applicable
        if (musicPlayer.clip != null) {
            // The old clip is destroyed first; an empty filename or unknown extension then leaves
            // no clip, so Play only logs and Pause and Stop do nothing.
            Destroy(musicPlayer.clip);
            musicPlayer.clip = null;
        }
        if (string.IsNullOrEmpty(filename)) {
            return;
        }
        // case: load wav
        if (filename.EndsWith("wav")) {
            // The extension test is case-sensitive, so "TRACK.WAV" takes the unknown-format
            // branch.
            musicPlayer.clip = FromWavData(data);
        // case: mp3
        } else if (filename.EndsWith("mp3")) {
            musicPlayer.clip = FromMp3Data(data);
        // case: unknown filetype
        } else {
            Debug.Log("Received audio file of unknown format: "+ filename +" Cannot play as background music");
        }
    }

    public void PlayBackgroundMusic() {
        if (musicPlayer != null && musicPlayer.clip != null) {
            musicPlayer.Play();
        } else {
            Debug.Log("Music player is null, cannot play background music! Did you forget to call SetBackgroundMusic before PlayBackgroundMusic?");
        }
    }

    public void PauseBackgroundMusic() {
        if (musicPlayer != null && musicPlayer.clip != null) {
            musicPlayer.Pause();
        }
    }

    public void StopBackgroundMusic() {
        if (musicPlayer != null && musicPlayer.clip != null) {
            musicPlayer.Stop();
        }
    }

    public void MuteBackgroundMusic() {
        if (musicPlayer != null) {
            musicPlayer.volume = 0;
        }
        isBackgroundMusicMuted = true;
    }

    public void UnmuteBackgroundMusic() {
        if (musicPlayer != null) {
            musicPlayer.volume = 1;
        }
        isBackgroundMusicMuted = false;
    }

    public bool IsBackgroundMusicMuted() {
        return isBackgroundMusicMuted;
    }

    void Start() {
        
    }

    void Update() {

    }

    /// <summary>
    /// MP3 bytes are decoded to PCM with NAudio and rewritten as in-memory WAV bytes, then parsed
    /// the same way as WAV input.
    /// </summary>
    private AudioClip FromMp3Data(byte[] data) {
        // Load the data into a stream
        MemoryStream mp3Stream = new MemoryStream(data);
        // Convert the data in the stream to WAV format
        WAV wav = new WAV(AudioMemStream(WaveFormatConversionStream.CreatePcmStream(new Mp3FileReader(mp3Stream))).ToArray());
        Debug.Log(wav);  // Not required
        // Create a clip from the wav data
        AudioClip clip = AudioClip.Create("backgroundMusic", wav.SampleCount, 1, wav.Frequency, false);

        // Set data on the clip
        clip.SetData(wav.LeftChannel, 0);  // Load the audio data into the clip
        return clip;
    }

    private AudioClip FromWavData(byte[] data) {
        // LeftChannel samples go into a clip created with one channel, SampleCount samples and the
        // parsed Frequency.
        WAV wav = new WAV(data);
        Debug.Log(wav);  // Not required
        // Create a clip from the wav data
        AudioClip clip = AudioClip.Create("backgroundMusic", wav.SampleCount, 1, wav.Frequency, false);
        // Set data on the clip
        clip.SetData(wav.LeftChannel, 0);  // Load the audio data into the clip
        return clip;
    }

    /// <summary>
    /// Reads the whole stream from position 0 into one buffer and writes it through WaveFileWriter;
    /// Convert.ToInt32 throws for streams over int.MaxValue bytes.
    /// </summary>
    private static System.IO.MemoryStream AudioMemStream(WaveStream waveStream) {
        var outputStream = new System.IO.MemoryStream();
        using (var waveFileWriter = new WaveFileWriter(outputStream, waveStream.WaveFormat)) {
            var bytes = new byte[waveStream.Length];
            waveStream.Position = 0;
            waveStream.Read(bytes, 0, Convert.ToInt32(waveStream.Length));
            waveFileWriter.Write(bytes, 0, bytes.Length);
            waveFileWriter.Flush();
        }
        return outputStream;
    }

    internal void resetSound() {
        // Makes the next LateUpdate rerun the on/off side effects even if the state is unchanged.
        forceUpdate = true;
    }

    internal bool EnableSound {
        get {
            // Enabled only when the flag is set and the application window is visible.
            return _enableSound && IxvoVo.ApplicationStateManager.Instance.IsWindowVisible();
        }
        set {
            _enableSound = value;
        }
    }

    void LateUpdate() {
        // update the client's inside status
        if (InteriorSoundVolume.isInside) {
            IxvoVo.RenderingManager.Instance.setUserInside(true);
        } else {
            IxvoVo.RenderingManager.Instance.setUserInside(false);
        }
        if (EnableSound) {
            if (InteriorSoundVolume.isInside) {
                turnSoundOnOrOff(false);
            } else {
                turnSoundOnOrOff(true);
            }
        } else {
            turnSoundOnOrOff(false);
        }
    }
    
    private bool forceUpdate = false;

    private bool _soundEnabled = true;

    private void turnSoundOnOrOff(bool enable) {
        bool changed = false;
        // Side effects run only on a change or forced refresh, since LateUpdate calls this every
        // frame; _soundEnabled starts true, so an outdoor first frame does nothing.
        if (enable != _soundEnabled || forceUpdate) {
            changed = true;
        }
        _soundEnabled = enable;
        if (changed) {
            forceUpdate = false;

            // Log a message when the user enters/exits the interior
            if (_soundEnabled) {
                Debug.Log("I am outside. Turning sounds on.");
            } else {
                Debug.Log("I am on an interior floor. Turning sounds off.");
            }
            
            // update audio sources & lighting
            IxvoVo.RenderingManager.Instance.updateAmbientLighting();
            // Reaches active AudioSources under the scapes manager; GetComponentsInChildren skips
            // inactive ones by default.
            foreach (AudioSource x in IxvoVo.ICEscapesManager.Instance.GetComponentsInChildren<AudioSource>()) {
                x.enabled = _soundEnabled;
            }

            // Needs an EnviroSkyMgr that is not the LIGHT version, and an EnviroInterior on this
            // same object.
            if (EnviroSkyMgr.instance != null && EnviroSkyMgr.instance.currentEnviroSkyVersion != EnviroSkyMgr.EnviroSkyVersion.LIGHT) {
                EnviroInterior interiormgr = gameObject.GetComponent<EnviroInterior>();
                //Remove interior effect since we are now at the outside world

                if (_soundEnabled) {
                    interiormgr.Exit();
                } else {
                    //Add interior effect since we are now indoors
                    interiormgr.Enter();
                }
            }

        }

    }

}
