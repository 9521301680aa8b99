/*
 * Telemetry sources, with NONE = 0 as the default value.
 */
namespace IxvoVo.Multiplayer
{
    public enum TelemetrySourceType
    {
        NONE,
        LOCAL,
        VRPN
    }
}
