/*
 * Interface for an object that receives two notifications: a fade-out has finished, with an isMain
 * flag, or a fade-in has finished.
 */
using UnityEngine;

namespace Assets.IxvoVo.Scripts.Camera
{
    public interface CameraCallbackObject
    {
        void notifyFadedOut(bool isMain);
        void notifyFadedIn();
    }
}
