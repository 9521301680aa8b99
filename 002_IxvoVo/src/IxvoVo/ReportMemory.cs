/*
 * Declares memory-tracking state on a Unity component: per-instance counters and flags, plus
 * static fields shared by every instance.
 */
using UnityEngine;
using UnityEngine.UI;
using IxvoVo;

namespace IxvoVo
{
    public class ReportMemory : MonoBehaviour {
        private static float INITIAL_VIRTUAL_MEMORY = 0.0f;
        private static float ESTIMATED_MAX_MEMORY;
        internal long usedMemoryInOurControl = 0;

        float lastReport = 0.0f;

        GameObject MemoryUsePanelObject = null;
        long logCounter = 0;

        /// <summary>
        /// Static, so a single warning count is shared by all instances and is reachable from other
        /// code in the assembly.
        /// </summary>
        internal static int displayedWarning = 0;
        bool lowMem = false;

        void Awake() {

        }

        // Use this for initialization
        void Start () {
        }

        // Update is called once per frame
        void Update () {
        }

        void LogMemory(bool force = false)
        {
        }

        private void OnLowMemory()
        {
        }
    }
}
