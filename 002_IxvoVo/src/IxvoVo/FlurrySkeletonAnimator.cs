using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Sits on an avatar prefab and names the parts that other scripts follow (head, pelvis and the
    /// head and body meshes). The streaming client that feeds the skeleton and the player it shows
    /// are handed in when the avatar is loaded.
    /// </summary>
    public class FlurrySkeletonAnimator : MonoBehaviour
    {
        public GameObject Head;
        public GameObject Pelvis;
        public GameObject HeadMesh;
        public GameObject BodyMesh;
        public GameObject VRMenu;

        public OptitrackToFlurryStreamingClient StreamingClient;
        public string SkeletonAssetName;
        public bool tryToAttachInteractivityToHands;

        private Multiplayer.Player player;
        private bool isLocalPlayer;

        public void SetPlayer(Multiplayer.Player player, bool isLocalPlayer)
        {
            this.player = player;
            this.isLocalPlayer = isLocalPlayer;
        }

        public void SetVRMenuVisibility(bool visible)
        {
            if (VRMenu != null)
            {
                VRMenu.SetActive(visible);
            }
        }

        /// <summary>
        /// Drops the links to the streaming client and the player before the avatar is destroyed.
        /// </summary>
        public void Cleanup()
        {
            StreamingClient = null;
            player = null;
        }
    }
}
