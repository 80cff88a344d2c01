/*
 * Telemetry event kinds as separate bits, 1, 2 and 4, with no zero member.
 */
namespace PeldaDex.Common
{
    public enum TelemetryEventType
    {
        Info = 1,
        Data = 1 << 1,
        Error = 1 << 2
    }
}
