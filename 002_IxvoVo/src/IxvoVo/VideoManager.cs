/*
 * Shows a video when the main camera walks into one of a list of circular trigger zones, each tied
 * to an entity and a video URL. Update compares the camera position with each zone. With none
 * active, coming within half a zone's radius activates it: the other triggers, scene geometry and
 * players are hidden and its URL plays. With one active, leaving the full radius deactivates it
 * and restores everything. mCurrentVideo holds the active index or -1, and removals keep it
 * pointing at the same trigger.
 */
using RenderHeads.Media.AVProVideo;
using System.Collections.Generic;
using UnityEngine;

namespace IxvoVo
{
	public class VideoManager : MonoBehaviour
	{
		public GameObject VideoPlayerRoot;
		public MediaPlayer AVProPlayer;
		public YoutubeLiveStreamSystemAVPRO YouTubePlayer;
		public UnityStandardAssets.Utility.FollowTarget VideoSphere;

		// Trigger data for start and ending - meaning play or not to play.
		public GameObject VideoTriggerPrefab;
		public Material TransporterGlowingMaterial;
		public float GlowSpeed;

		public static VideoManager Instance;
		private GameObject mCurrentEntity;
		/// <summary>
		/// Captured in Awake so the pulse scales the material's starting colour each frame rather
		/// than compounding.
		/// </summary>
		private Color mStartingTransporterColor;

		private List<VideoTrigger> mVideoTriggers = new List<VideoTrigger>();
		/// <summary>
		/// Index into mVideoTriggers of the playing trigger, or -1 when none plays.
		/// </summary>
		private int mCurrentVideo = -1;

		void Awake()
		{
			Instance = this;
			mStartingTransporterColor = TransporterGlowingMaterial.color;
		}

		// Use this for initialization
		void Start()
		{
			VideoPlayerRoot.SetActive(false);
			YouTubePlayer.mplayer.Events.AddListener(OnVideoEvent);

		}

		// Update is called once per frame
		void Update()
		{
			GameObject cameraObj = ClientChooser.getMainCamera();
			if (cameraObj != null)
			{
				Vector3 pos = cameraObj.transform.position;

				if (mCurrentVideo != -1)
				{
					// The exit radius is twice the entry radius, so small movements near the edge
					// do not toggle playback.
					if (!mVideoTriggers[mCurrentVideo].IsPointInside(pos, 1.0f))
					{
						DeactivateTrigger();
					}
				}
				else
				{
					for (int i = 0; i < mVideoTriggers.Count; i++)
					{
						if (mVideoTriggers[i].IsPointInside(pos, 0.5f))
						{
							ActivateTrigger(i);
						}
					}
				}
			}

			// Scales the starting colour by |cos(time × GlowSpeed)|, pulsing between full colour
			// and black. With GlowSpeed 2 a pulse repeats every π/2, about 1.57 seconds. Alpha is
			// set to 1.
			TransporterGlowingMaterial.color = new Color(
				mStartingTransporterColor.r * Mathf.Abs(Mathf.Cos(Time.time * GlowSpeed)),
				mStartingTransporterColor.g * Mathf.Abs(Mathf.Cos(Time.time * GlowSpeed)),
				mStartingTransporterColor.b * Mathf.Abs(Mathf.Cos(Time.time * GlowSpeed)));
		}

		public void AddTrigger(long entityId, string url, float x, float y, float z, float radius)
		{
			// Removing any existing trigger for this entity first keeps one trigger per entity id
			// for triggers added here.
			EntityDestroyed(entityId);

			GameObject newTrigger = Instantiate(VideoTriggerPrefab);
			newTrigger.transform.SetParent(transform, false);
			newTrigger.transform.position = new Vector3(x, y, z);

			VideoTrigger trigger = new VideoTrigger(entityId, url, x, y, z, radius, newTrigger);

			//Start idle animation
			trigger.StartIdleVFX();

			mVideoTriggers.Add(trigger);
		}

		public void EntityDestroyed(long entityId)
		{
			// Walks backwards so RemoveAt does not shift entries not yet visited. Removing an
			// entry below the active index shifts that index down: active 3 with index 1 removed
			// becomes 2.
			for (int i = mVideoTriggers.Count - 1; i >= 0; i--)
			{
				if (mVideoTriggers[i].EntityId == entityId)
				{
					if (i == mCurrentVideo)
					{
						DeactivateTrigger();
					}
					else if (i < mCurrentVideo)
					{
						mCurrentVideo--;
					}
					mVideoTriggers[i].Destroy();
					mVideoTriggers.RemoveAt(i);
				}
			}
		}

		public void DestroyAllTriggers()
		{
			if (mCurrentVideo != -1)
			{
				DeactivateTrigger();
				mCurrentVideo = -1;
			}

			for (int i = mVideoTriggers.Count - 1; i >= 0; i--)
			{
				mVideoTriggers[i].Destroy();
				mVideoTriggers.RemoveAt(i);
			}
		}

		private void ActivateTrigger(int which)
		{
			//Make all the triggers disappear
			for (int i = 0; i < mVideoTriggers.Count; i++)
			{
				if (i == which)
				{
					mVideoTriggers[i].StartActivation();
				}
				else
				{
					mVideoTriggers[i].SetVisible(false);
				}
			}

			//Hide all geometry
			Calibration.hideVisibleGeometry();
			EntityManager.Instance.getIcePlayersRootObject().SetActive(false);

			//Show the video
			VideoPlayerRoot.SetActive(true);
			if (VideoSphere != null)
			{
				// The video sphere follows the main camera so the video surrounds the viewer.
				VideoSphere.target = ClientChooser.getMainCamera().transform;
			}
			YouTubePlayer.PlayYoutubeVideo(mVideoTriggers[which].VideoURL);
			mCurrentVideo = which;
		}

		private void DeactivateTrigger()
		{
			//stop the current video
			mVideoTriggers[mCurrentVideo].StopActivation();
			//Make all the triggers appear
			for (int i = 0; i < mVideoTriggers.Count; i++)
			{
				mVideoTriggers[i].SetVisible(true);
				mVideoTriggers[i].StartIdleVFX();
			}

			//Show the geometry
			Calibration.showHiddenGeometry();
			EntityManager.Instance.getIcePlayersRootObject().SetActive(true);
			if (mCurrentEntity != null)
			{
				// Passing true keeps the entity's world position when it is reparented under the
				// entities root.
				mCurrentEntity.transform.SetParent(EntityManager.Instance.getIceEntitiesRootObject().transform, true);
			}

			//Hide the video
			AVProPlayer.Stop();
			VideoPlayerRoot.SetActive(false);
			mCurrentVideo = -1;
		}

		public void OnVideoEvent(MediaPlayer mp, MediaPlayerEvent.EventType et, ErrorCode errorCode)
		{
			if (et == MediaPlayerEvent.EventType.FirstFrameReady)
			{
				Debug.Log("First frame ready");
				// Once the first frame is ready, the active trigger's effect stops and the trigger
				// is hidden, so only the video remains visible.
				mVideoTriggers[mCurrentVideo].StopActivation();
				mVideoTriggers[mCurrentVideo].SetVisible(false);
			}
			else
			{
				Debug.Log("Video Event: " + et.ToString());

			}
		}
	}
}
