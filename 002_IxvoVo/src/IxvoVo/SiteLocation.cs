using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Holds only a site name set in the inspector. Start and Update are empty.
    /// </summary>
    public class SiteLocation : MonoBehaviour
    {
        public string SiteLocationName;

        // Start is called before the first frame update
        void Start()
        {

        }

        // Update is called once per frame
        void Update()
        {

        }
    }
}
