/*
 * Webcam abstraction that supplies the frame texture and its size, playback control, and pixel
 * copies. GetPixels takes a Color32 buffer and returns an array. Rotation, vertical mirroring,
 * euler angles, scale and a checksum describe the current image.
 */
using UnityEngine;

namespace BarcodeScanner
{
    
    public interface IWebcam
    {
        Texture Texture { get; }
        int Width { get; }
        int Height { get; }

        void SetSize();
        bool IsReady();
        bool IsPlaying();
        void Play();
        void Stop();
        void Destroy();

        Color32[] GetPixels(Color32[] data);

        float GetRotation();
        bool IsVerticalyMirrored();
        Vector3 GetEulerAngles();
        Vector3 GetScale();
        int GetChecksum();
    } 
}
