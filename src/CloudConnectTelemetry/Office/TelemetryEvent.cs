using ProtoBuf;

namespace CloudConnectTelemetry.Office
{
    /// <summary>
    /// One telemetry record. Telemetry.Write sets the session and the time (Unix milliseconds).
    /// </summary>
    [ProtoContract]
    public class TelemetryEvent
    {
        [ProtoMember(1)]
        public Guid SessionId { get; set; }

        [ProtoMember(2)]
        public long Time { get; set; }
    }
}
