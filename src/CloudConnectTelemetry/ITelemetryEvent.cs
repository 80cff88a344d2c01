namespace CloudConnectTelemetry
{
    /// <summary>
    /// An event the host records: it builds the message that Telemetry stamps and stores.
    /// </summary>
    public interface ITelemetryEvent
    {
        Office.TelemetryEvent CreateEvent();
    }
}
