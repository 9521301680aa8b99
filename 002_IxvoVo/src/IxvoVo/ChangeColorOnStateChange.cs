using UnityEngine;
using UnityEngine.UI;
using IxvoVo.Multiplayer;

namespace IxvoVo{
    // This is used by the Profile Settings Panels with the check mark buttons
    // these are the highlighter behind the two check mark buttons
    public class ChangeColorOnStateChange : MonoBehaviour , ApplicationUIState.ApplicationUIStateChangeListener
    {
        public UIState watchState; // when in this UI state, highlight this class
        public Image image; // this image is the highlighter behind the check mark button

        // a highlighter color
        static Color highlightColor = new Color(.2274509804f, .8666666667f, .8000000000f);

        // Start is called before the first frame update
        void Start()
        {
            // Listens for every UI state change from here on. The highlight is only set by changes
            // made after Start.
            ApplicationUIState.registerUIStateChangeListener(this);
        }

        // Update is called once per frame
        void Update()
        {
        
        }

        /// <summary>
        /// The old-state check runs first, so a change from the watched state to itself turns the
        /// highlight off. A change between two other states leaves the image as it was.
        /// </summary>
        public void uiStateChanged(UIState oldState, UIState newState) {
            // if the old UI state was the state we are watching, this object should no longer highlight
            if(oldState == watchState){
                image.enabled = false;
                return;
            }

            // if the new UI state is the state we are watching, this object should highlight
            if(newState == watchState){
                image.enabled = true;
                return;
            }


        }

    }



}
