using ProtoBuf;
using System.Security.Cryptography;
using System.Timers;
using Timer = System.Timers.Timer;

namespace PeldaDex.Common.Entities
{
    public enum ReportType
    {
        /// <summary>
        /// The only report kind so far.
        /// </summary>
        CallStack
    }
}
