using TMPro;
using UnityEngine;

// This is the class for the Help Video Tutorials panel, 
// Open by clicking Help button in sidebarUI container panels
namespace IxvoVo{
	public class HelpVideosUI : MonoBehaviour{

		/// <summary>
		/// Stays empty until Start builds it, so a video played before Start gets a bare file name.
		/// </summary>
		string videoURL = "";
		string VIDEOS_VERSION = "1";

		// the actual file names of the videos, so not really a URL
		
		string measureVideo = "IxvoVoConnect-VR-Measure.mp4";
		string participantsVideo = "IxvoVoConnect-VR-Participants.mp4";
		string profileVideo = "IxvoVoConnect-VR-Profile.mp4";
		string stagesVideo = "IxvoVoConnect-VR-Stages.mp4";
		string teleportVideo = "IxvoVoConnect-VR-Teleport.mp4";

		// for the PlayVideoUI to find the name of the selected choice
		public enum HelpVideoChoice{
			EditProfile,
			UseParticpantsMenu, 
			UseStagesAndViewpoints,
			TeleportMovement,
			UseMeasureTool
		}
		// for the PlayVideoUI
		internal static string currentVideoToPlay = "";
		
		// the UI text for each choice
		public TextMeshProUGUI measureTitleText;
		public TextMeshProUGUI participantsTitleText;
		public TextMeshProUGUI profileTitleText;
		public TextMeshProUGUI stagesTitleText;
		public TextMeshProUGUI teleportTitleText;

		// the UI text for each choice in the PlayVideoUI
		internal static TextMeshProUGUI currentVideoTitleText;

		// Use this for initialization
		void Start(){
			// builde the base url
			videoURL = "https://videos.example/Video/Help/VR/"+VIDEOS_VERSION+"/";
		}

		// Update is called once per frame
		void Update(){
			
		}

		// for the panel open button
		public void Show(){
			// The desktop sidebar is only used on the desktop client. The HMD sidebar opens
			// whenever its manager exists.
			if (ZENBEVIO.UI.DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D){
                ZENBEVIO.UI.DesktopUI.Instance.SideBarUI.OpenContainerPanel();
            }

            if (HMDUIManager.Instance != null){
                HMDUIManager.Instance.SideBarUI.OpenContainerPanel();
            }
			
			gameObject.SetActive(true);
		}

		// this is for the exit button of its own panel
		public void Hide(){
			// Closing goes through the sidebar, which is handed this panel. Only when no sidebar
			// applies is the panel deactivated here.
			if (ZENBEVIO.UI.DesktopUI.Instance != null && ClientChooser.GetClientType() == ClientChooser.ClientType.NORMAL_3D){
                ZENBEVIO.UI.DesktopUI.Instance.SideBarUI.CloseContainerPanel(true, gameObject);
                return;
            }

            if (HMDUIManager.Instance != null){
                HMDUIManager.Instance.SideBarUI.CloseContainerPanel(true, gameObject);
                return;
            }

			gameObject.SetActive(false);
		}

		// a public function to call the private one below, which works better for the UI parameter button instantiation
		public void PlayHelpVideo(string choice){

			Debug.Log("Playing Help Video: " + choice);

			// convert the string to an enum value
			HelpVideoChoice getChoice = (HelpVideoChoice)System.Enum.Parse(typeof(HelpVideoChoice), choice);

			PlayHelpVideo(getChoice);
		}

		// the PlayVideoUI will call this with a HelpVideoChoice
		public void PlayHelpVideo(HelpVideoChoice choice){

			

			// based on the choice, build the complete video name
			string videoName = videoURL;
			// A value outside these cases leaves only the base folder as the name and keeps the
			// previous title text.
			switch(choice){
				case HelpVideoChoice.EditProfile:
					videoName+=profileVideo;
					currentVideoTitleText = profileTitleText;
					break;
				case HelpVideoChoice.UseParticpantsMenu:
					videoName+=participantsVideo;
					currentVideoTitleText = participantsTitleText;
					break;
				case HelpVideoChoice.UseStagesAndViewpoints:
					videoName+=stagesVideo;
					currentVideoTitleText = stagesTitleText;
					break;
				case HelpVideoChoice.TeleportMovement:
					videoName+=teleportVideo;
					currentVideoTitleText = teleportTitleText;
					break;
				case HelpVideoChoice.UseMeasureTool:
					videoName+=measureVideo;
					currentVideoTitleText = measureTitleText;
					break;
			}

			Debug.Log("Playing Help Video: " + videoName);
			

			// Stored statically so the video panel opened by the state change can read it.
			currentVideoToPlay = videoName;
			// change the UI state to the PlayVideoHelp panel, which will play the result video
			ApplicationUIState.setUIState(UIState.PlayVideo);
		}
		
	}
}
