/*
 * Adds an extension that turns a DeviceType into display text. It spells out three values and
 * falls back to the enum member's own name for all others.
 */
using IxvoVo.Multiplayer;


namespace IxvoVo.Multiplayer
{
    public static class PlayerEnumerationExtensions
    {

        public static string GetReadableString(this DeviceType deviceType)
        {
            if(deviceType == DeviceType.Unknown)
            {
                return "Unknown Device";
            } else if(deviceType == DeviceType.IPad)
            {
                return "iPad";
            }else if(deviceType == DeviceType.IPhone)
            {
                return "iPhone";
            } else
            {
                return deviceType.ToString();
            }
        }
    }
}
