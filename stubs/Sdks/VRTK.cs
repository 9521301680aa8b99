// Stand-in for VRTK's controller events: no controller is attached, so no grip is pressed.
using UnityEngine;

namespace VRTK
{
    public class VRTK_ControllerEvents : MonoBehaviour
    {
        public bool gripPressed;
    }
}
