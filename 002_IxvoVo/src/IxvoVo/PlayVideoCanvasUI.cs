/*
 * Plays a help video chosen elsewhere: Show copies the title and URL from HelpVideosUI's static
 * fields, rewinds and plays; clicking the video toggles play and pause, and leaving pauses it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnigineApp.Messaging.Command.Invoker;
using IxvoVo;
using UnityEngine.Video;
using TMPro;

namespace IxvoVo
{
	public class PlayVideoCanvasUI : MonoBehaviour
	{
		public Text TitleText;
		public VideoPlayer videoPlayer;

		// Use this for initialization
		void Start()
		{

		}

		// Update is called once per frame
		void Update()
		{

		}
		
		/// <summary>
		/// A video that has finished or not started is neither paused nor playing, so it restarts
		/// from zero.
		/// </summary>
		public void clickVideo()
		{
			if (videoPlayer.isPaused)
				videoPlayer.Play();
			else if (videoPlayer.isPlaying)
				videoPlayer.Pause();
			else
			{
				videoPlayer.time = 0;
				videoPlayer.Play();
			}
		}
		
		public void BackButtonClicked()
		{
			if (videoPlayer.isPlaying)
				videoPlayer.Pause();
			ApplicationUIState.setUIState(UIState.HelpVideoChoices);
		}

		public void Show()
		{
			TitleText.text = HelpVideosUI.currentVideoTitleText.text;
			videoPlayer.time = 0;
			videoPlayer.url = HelpVideosUI.currentVideoToPlay;
			gameObject.SetActive(true);
			videoPlayer.Play();
		}

		public void Hide()
		{
			if (videoPlayer.isPlaying)
				videoPlayer.Pause();
			gameObject.SetActive(false);
		}

	}
}
