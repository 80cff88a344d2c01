using System;
using System.Collections.Specialized;
using System.Reflection;

using PeldaDex.Common.Diagnostics;
using PeldaDex.Common.Entities;
using PeldaDex.Common.Exceptions;
using PeldaDex.Common.Properties;

namespace PeldaDex.Common
{
    /// <summary>
    /// Turns unhandled exceptions into crash reports and hands them to the store the hosting
    /// program sets at start-up.
    /// </summary>
    public class CrashReportManager
    {
        public static CrashReportManager Instance = new CrashReportManager();

        /// <summary>
        /// Where reports go; set by the host. While it is null, exceptions are only logged.
        /// </summary>
        public ICrashReportsStore Store { get; set; }

        /// <summary>
        /// The Office application hosting the plugin, added to each report when the host sets it.
        /// </summary>
        public IPluginEnvironment Environment { get; set; }

        /// <summary>
        /// Logs the exception and, unless its type is marked IgnoreForCrashReports, stores a report
        /// for it. With rethrow set the exception is thrown again afterwards.
        /// </summary>
        public void ReportUnhandledException(Exception exception, bool rethrow)
        {
            Log.Write(LogLevel.Error, exception);

            if (!IgnoreForCrashReportsAttribute.IsSet(exception.GetType()))
            {
                CrashReport report = CreateReport(exception);
                if (Store != null)
                {
                    Store.AddCrashReport(report);
                }
            }

            if (rethrow)
            {
                throw exception;
            }
        }

        private CrashReport CreateReport(Exception exception)
        {
            CrashReport report = new CrashReport
            {
                ClientReportId = Guid.NewGuid().ToString(),
                Version = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                ClientId = CommonSettings.Default.GetOrCreateInstanceGuid().ToString(),
                Signature1 = exception.GetType().FullName,
                Signature2 = LogExceptionDecorator.GetInnerMostStackFrameExceptionHash(exception),
                ExceptionDetail = LogExceptionDecorator.ToString(exception),
            };

            IPluginEnvironment environment = Environment;
            if (environment != null)
            {
                report.AdditionalMetadata = new NameValueCollection
                {
                    { "OfficeApplicationName", environment.OfficeApplicationName },
                    { "OfficeApplicationVersion", environment.OfficeApplicationVersion },
                    { "OfficeInvocationContext", environment.OfficeInvocationContext.ToString() },
                    { "LifecycleEvents", environment.LifecycleEvents },
                };
            }
            return report;
        }
    }
}
