/*
 * Chooser page shown after a VR headset is found; it adds no behaviour.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UnityEngine.XR;

namespace IxvoVo
{
    public class VRConnectionSuccessPage : ClientChooserPage
    {
    }
}
