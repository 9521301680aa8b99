using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo
{
    public class UIManager : MonoBehaviour
    {
        /** The global singleton will be set in Awake() */
        static public UIManager Instance;

        /// <summary>
        /// Sets the last awakened instance as the global one.
        /// </summary>
        void Awake()
        {
            Instance = this;
        }
    }
}
