/*
 * Plays looping videos stored as image sequences under Resources by swapping a material's main
 * texture each frame. A static initialize call loads five clips once into data shared by all
 * instances, timed at 15 fps. Each instance then selects a clip by index and tracks its own start
 * and pause times. setPlaybackState only queues a state change, which the next Update applies,
 * shifting startTime so that pausing and resuming keep the loop position.
 */
using UnityEngine;

namespace IxvoVo
{
	public class VideoFromImages : MonoBehaviour
	{
		private static VideoFromImagesData[] videoData;
		private int _currentVideo = 0;
		public int currentVideo {
			get { return _currentVideo; }
			// The setter wraps the index by the clip count, so 7 selects clip 2. It needs
			// initialize to have run first.
			set { _currentVideo = value % videoData.Length; }
		}

		private float startTime = 0;
		private VideoPlaybackState playbackState = VideoPlaybackState.Running;
		private VideoPlaybackState nextState = VideoPlaybackState.Running;
		private float pauseTime = 0;
		private bool requestChangePlaybackState;
		
		internal static void initialize()
		{
			if (videoData == null)
			{
				videoData = new VideoFromImagesData[5];
				for (int index = 0; index < videoData.Length; index++)
				{
					videoData[index] = new VideoFromImagesData();
					videoData[index].textures = null;
				}

				videoData[0].videoPath = "Videos/Video_Loop_01";
				videoData[1].videoPath = "Videos/Video_Loop_03";
				videoData[2].videoPath = "Videos/Video_Loop_04";
				videoData[3].videoPath = "Videos/Video_Loop_AAE_ICE";
				videoData[4].videoPath = "Videos/Video_Loop_Hangouts";

				for (int index = 0; index < videoData.Length; index++)
				{
					loadVideo(index);
				}
			}
		}
		
		// Use this for initialization
		void Start ()
		{
			// The loop is timed from the first frame this instance runs.
			startTime = Time.time; 
		}

		public static void loadVideo(int index)
		{
			Object[] textures = Resources.LoadAll(videoData[index].videoPath, typeof(Texture2D));
			videoData[index].totalFrames = textures.Length;
			float fps = 15f;
			// Duration assumes 15 frames per second, so 45 images give 3 seconds.
			videoData[index].totalTime = videoData[index].totalFrames * (1 / fps);

			videoData[index].textures = new Texture[textures.Length];
			for (int index2 = 0; index2 < textures.Length; index2++)
			{
				videoData[index].textures[index2] = (Texture2D)textures[index2];
			}
		}

		// Update is called once per frame
		void Update ()
		{
			if (requestChangePlaybackState)
			{
				requestChangePlaybackState = false;
				changePlaybackState();
			}

			if (playbackState == VideoPlaybackState.Running || playbackState == VideoPlaybackState.Paused)
			{
				Material material = gameObject.GetComponent<MeshRenderer>().material;
				VideoFromImagesData data = videoData[currentVideo];

				float currentTime;
				if (playbackState == VideoPlaybackState.Running)
				{
					currentTime = Time.time;
				}
				else
				{
					// While paused, time is frozen at pauseTime, so the same frame is set on every
					// Update.
					currentTime = pauseTime;
				}

				// For example, a 3 s clip of 45 frames with 7.5 s elapsed is 1.5 s into the loop,
				// which gives frame (1.5 / 3) × 45 = 22. The trailing modulo keeps the index below
				// the frame count.
				float totalTimeIntoLoop = (currentTime - startTime) % data.totalTime;
				int frameNumber = ((int)(((totalTimeIntoLoop / data.totalTime) * data.totalFrames)) % data.totalFrames);
				material.SetTexture("_MainTex", data.textures[frameNumber]);
			}
		}

		void changePlaybackState()
		{
			if (nextState != playbackState) {
				switch (playbackState) {
				case VideoPlaybackState.Paused:
					switch (nextState) {
					case VideoPlaybackState.Stopped:
						break;
					case VideoPlaybackState.Running:
						VideoFromImagesData data = videoData[currentVideo];
						float totalTimeIntoLoop = (pauseTime - startTime) % data.totalTime;
						// On resume, startTime moves back so the elapsed loop time matches the
						// paused spot. If the clip was paused 1.2 s in, startTime becomes now −
						// 1.2.
						startTime = Time.time - totalTimeIntoLoop;
						break;
					}
					break;
				case VideoPlaybackState.Running:
					switch (nextState) {
					case VideoPlaybackState.Stopped:
						break;
					case VideoPlaybackState.Paused:
						pauseTime = Time.time;
						break;
					}
					break;
				case VideoPlaybackState.Stopped:
					switch (nextState) {
					case VideoPlaybackState.Paused:
						startTime = Time.time;
						pauseTime = Time.time;
						break;
					case VideoPlaybackState.Running:
						startTime = Time.time;
						break;
					}
					break;
				}
			}
			// The state is assigned even when unchanged. Stopped makes Update skip texture
			// changes, which leaves the last frame on the material.
			playbackState = nextState;
		}
		
		internal void setPlaybackState(VideoPlaybackState state)
		{
			nextState = state;
			// The change only takes effect at the start of the next Update.
			requestChangePlaybackState = true;
		}

		internal void restartVideo()
		{
			// Resetting both times restarts the loop at frame 0, whether the video is running or
			// paused.
			startTime = Time.time;
			pauseTime = Time.time;
		}
	}
}
