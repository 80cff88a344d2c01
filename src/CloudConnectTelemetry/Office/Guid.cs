using ProtoBuf;

namespace CloudConnectTelemetry.Office
{
    /// <summary>
    /// A GUID as a message: its 16 bytes, printed as the usual GUID text.
    /// </summary>
    [ProtoContract]
    public class Guid
    {
        public Guid()
        {
        }

        public Guid(System.Guid guid)
        {
            this.Bytes = guid.ToByteArray();
        }

        [ProtoMember(1)]
        public byte[] Bytes { get; set; }

        public override string ToString()
        {
            return new System.Guid(this.Bytes).ToString();
        }
    }
}
