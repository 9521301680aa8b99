// Stand-in for the Tales From The Rift canvas keyboard: no on-screen keyboard is shown here.
using UnityEngine;

namespace TalesFromTheRift
{
    public class CanvasKeyboard : MonoBehaviour
    {
        public static void Close() { }
    }

    public class OpenCanvasKeyboard : MonoBehaviour
    {
        public void OpenKeyboard() { }
        public void CloseKeyboard() { }
    }
}
