using System.Collections.Generic;
using UnityEngine;
using UMP;

/// <summary>
/// VideoPlayerComponent holds a reference for the UMP.VideoPlayer component so that  can access the video
/// video playback functions and update configurations from the server. Because this component is structured
/// with the VideoPlayer class, this clasas should never have to used directly (unless you're not using the 
/// UniversalMediaPlayer prefab).
/// </summary>
public class VideoPlayerComponent : MonoBehaviour {

    public UniversalMediaPlayer mPlayer;
    private string currentUrl = string.Empty;
    private Vector3 cachedCameraPosition = Vector3.zero;

    /// <summary>
    /// The states of the video player. Pending is an undetermined state and Unsuccessful is a failed state.
    /// </summary>
    private enum VideoErrorState { Pending, Unsuccessful };
    
    //Use a dictionary to keep track of video urls with an error
    private static Dictionary<string, VideoErrorState> videoAttempts = new Dictionary<string, VideoErrorState>();

    /// <summary>
    /// A function allowing app developers to set the scale of the video player.
    /// </summary>
    /// <param name="scale"> the scale multiplier.</param>
    public void SetScale(float scale)
    {
        transform.localScale = new Vector3(scale, scale, scale);
    }

    /// <summary>
    /// Updates the video url.
    /// </summary>
    /// <param name="url">the new video path</param>
    /// <param name="firstTime">whether it's the first time setting the path</param>
    public void UpdateVideoURL(string url, bool firstTime)
    {
        Debug.Log("Updating video URL: " + url);
        // attempt to play video once if url has not been tried
        if (!videoAttempts.ContainsKey(url))
            videoAttempts.Add(url, VideoErrorState.Pending);

        // A URL marked Unsuccessful is never assigned or played again.
        if (videoAttempts[url] != VideoErrorState.Unsuccessful)
        {
            currentUrl = url;
            mPlayer.Path = url;

            // Later updates only change the path; playback starts only on the first call.
            if (firstTime)
                mPlayer.Play();
        }
    }

    /// <summary>
    /// If video playback fails, UMP automatically fires this function. This function then notifies the user
    /// with a UI prompt.
    /// </summary>
    public void OnErrorEncountered()
    {
        mPlayer.Stop(true);

        // error dialog prompt
        if (videoAttempts[currentUrl] != VideoErrorState.Unsuccessful)
        {
            Debug.LogError("Failed to playback video at url: " + currentUrl);
            IxvoVo.ApplicationUIState.showOKDialog("Playback Error", "ICE is unable to play your video. Please confirm you have " +
                "the right path or try a new video. Also, note some videos cannot be played based on copyright grounds.",
                delegate
                {
                    // The URL is marked failed only when the dialog is dismissed, so repeated
                    // errors before then can raise more dialogs.
                    videoAttempts[currentUrl] = VideoErrorState.Unsuccessful;
                }, OKDialog.DialogVerticalPlacement.Centered);
        }
            
        // Clearing the path keeps the player from retrying the failed source.
        mPlayer.Path = string.Empty;
    }

    void Update()
    {
        GameObject cameraObject = ClientChooser.getMainCamera();
        // Volume is recomputed only when the camera has moved.
        if(!cachedCameraPosition.Equals(cameraObject.transform.position))
        {
            cachedCameraPosition = cameraObject.transform.position;
            float dist = Vector3.Distance(transform.position, cachedCameraPosition);
            // Falls off with the square of twice the distance: 0 m gives 100, 2.5 m gives 75, 5 m
            // or more gives 0.
            mPlayer.Volume = Mathf.Clamp(-Mathf.Pow(2 * dist, 2) + 100, 0, 100);
        }
    }
}
