using UnityEngine;

namespace IxvoVo
{
    public class HideIfProduction : MonoBehaviour
    {
        // Start is called before the first frame update
        void Start()
        {
            
        }

        // Update is called once per frame
        void Update()
        {
            
        }

        private void OnEnable()
        {
            // Hides this object when connected to the production hub, unless demos and shows are
            // enabled.
            if (Settings.HubUrl.Equals("https://hub.example") && !Settings.demosAndShows)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
