/*
 * Device kinds, with Unknown at ordinal 0, so a default value reads as Unknown.
 */
namespace IxvoVo.Multiplayer
{
    public enum DeviceType
    {
        Unknown,
        PC,
        Rift,
        Vive,
        VR,
        HoloLens,
        IPhone,
        IPad,
        Android,
        GearVR,
        Tango,
        Quest,
        WindowsMixedReality
    }
}
