/*
 * Delegate reporting a TelemetryDatum; originalContent is false when a caller omits it.
 */
namespace IxvoVo.Multiplayer
{
    public delegate void TelemetryUpdatedEventHandler(TelemetryDatum telemetryDatum, bool originalContent = false);
}
