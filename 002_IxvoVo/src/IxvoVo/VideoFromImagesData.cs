/*
 * Frame textures, a video path, a total time and a frame count; copying the struct copies the
 * fields, but textures still refers to the same array.
 */
using UnityEngine;

namespace IxvoVo
{
    public struct VideoFromImagesData
    {
        public Texture[] textures;
        public string videoPath;
        public float totalTime;
        public int totalFrames;
    }
}
