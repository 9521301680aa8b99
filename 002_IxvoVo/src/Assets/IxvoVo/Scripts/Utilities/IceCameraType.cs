/*
 * Names three camera kinds, with implicit ordinals from VirtualCamera = 0 to CompositeCamera = 2.
 */
namespace Assets.IxvoVo.Scripts.Utilities
{
    public enum IceCameraType
    {
        VirtualCamera,
        RiftCamera,
        CompositeCamera
    }
}
