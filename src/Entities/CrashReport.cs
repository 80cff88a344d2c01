/*
 * Serializable data holder for one crash report: identifiers, version, comment, two signatures,
 * exception detail and name-value metadata, all settable.
 */
using System.Collections.Specialized;
using System.Diagnostics.CodeAnalysis;

namespace PeldaDex.Common.Entities
{
    [System.Serializable]
    public class CrashReport
    {
        [SuppressMessage("Microsoft.Performance", "CA1822:MarkMembersAsStatic", Justification = "This is not read-only.")]
        public ReportType Type
        {
            // Type has no setter and always returns CallStack.
            get { return ReportType.CallStack; }
        }

        public string ClientReportId { get; set; }
        public string Comment { get; set; }
        public string Version { get; set; }
        public string ClientId { get; set; }
        public string Signature1 { get; set; }
        public string Signature2 { get; set; }
        public string ExceptionDetail { get; set; }

        public NameValueCollection AdditionalMetadata { get; set; }
    }
}
