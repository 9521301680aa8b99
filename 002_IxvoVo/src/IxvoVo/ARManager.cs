using UnityEngine;

namespace IxvoVo
{
    /// <summary>
    /// Holds the most recently awakened instance in Instance; a later instance replaces the earlier
    /// one.
    /// </summary>
    public class ARManager : MonoBehaviour {
        public static ARManager Instance;
        private void Awake()
	    {
	        Instance = this;
	    }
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
