/*
 * Deactivates its own game object on enable when the current client type, as reported by
 * ClientChooser, matches one of the selected hide flags.
 */
using UnityEngine;

namespace IxvoVo
{
    public class HideForClients : MonoBehaviour
    {
        public bool HideForDesktop;
        public bool HideForHMD;
        public bool HideForMobileAR;

        private void OnEnable()
        {
            if (ClientChooser.isWindowedClient() && this.HideForDesktop)
            {
                gameObject.SetActive(false);
                // Returning here skips the remaining checks once the object is already inactive.
                return;
            }

            if (ClientChooser.isWindowedARClient() && this.HideForMobileAR)
            {
                gameObject.SetActive(false);
                return;
            }

            if (ClientChooser.isHMD(false) && this.HideForHMD)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
