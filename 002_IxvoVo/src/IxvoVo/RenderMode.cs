/*
 * Render modes NORMAL = 0, OCCLUSION = 1 and NONE = 2; code that also imports UnityEngine, which
 * has its own RenderMode, must qualify the name.
 */
namespace IxvoVo
{
    public enum RenderMode
    {
        NORMAL,
        OCCLUSION,
        NONE
    }
}
