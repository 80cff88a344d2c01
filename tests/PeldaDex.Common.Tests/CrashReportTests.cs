/*
 * Tests CrashReportManager through ExceptionUtilities.Report. Each test points the shared Instance
 * at a fresh in-memory store and a fixed Office environment, and Dispose sets both back to null so
 * later tests in the process find no store. The tests check what a report holds, that exception
 * types marked IgnoreForCrashReports are only logged, and that RegistryConfigurator.CheckSettings
 * reports a registry failure.
 */
using System;
using System.Collections.Generic;
using Microsoft.Win32;
using PeldaDex.Common.Entities;
using PeldaDex.Common.Exceptions;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class CrashReportTests : IDisposable
    {
        /// <summary>
        /// Keeps reports in arrival order, so a test can index them as first and second.
        /// </summary>
        private class Store : ICrashReportsStore
        {
            public readonly List<CrashReport> Reports = new List<CrashReport>();

            public void AddCrashReport(CrashReport crashReport) { Reports.Add(crashReport); }

            public void RemoveCrashReport(CrashReport crashReport) { Reports.Remove(crashReport); }

            public IEnumerable<CrashReport> GetCrashReports() { return Reports; }
        }

        /// <summary>
        /// Fixed answers let the test check each metadata entry; "Embedded" comes from the enum's
        /// ToString.
        /// </summary>
        private class Environment : IPluginEnvironment
        {
            public string OfficeApplicationName { get { return "Word"; } }

            public string OfficeApplicationVersion { get { return "14.0"; } }

            public InvocationContext OfficeInvocationContext { get { return InvocationContext.Embedded; } }

            public string LifecycleEvents { get { return "Startup"; } }
        }

        [IgnoreForCrashReports]
        private class IgnoredException : Exception
        {
        }

        /// <summary>
        /// Carries no attribute of its own, yet the test expects it to be ignored like its base, so
        /// the check has to see the attribute on the base class.
        /// </summary>
        private class IgnoredSubclassException : IgnoredException
        {
        }

        private readonly Store store = new Store();

        /// <summary>
        /// xUnit makes a new instance for each test, so this constructor and Dispose run around
        /// every test.
        /// </summary>
        public CrashReportTests()
        {
            CrashReportManager.Instance.Store = store;
            CrashReportManager.Instance.Environment = new Environment();
        }

        public void Dispose()
        {
            CrashReportManager.Instance.Store = null;
            CrashReportManager.Instance.Environment = null;
        }

        [Fact]
        public void ReportStoresOneReportForAFailure()
        {
            ExceptionUtilities.Report(() => { throw new InvalidOperationException("report me"); });
            ExceptionUtilities.Report(() => { throw new ArgumentException("and me"); });

            Assert.Equal(2, store.Reports.Count);
            CrashReport report = store.Reports[0];
            Assert.Equal("System.InvalidOperationException", report.Signature1);
            // Signature2 is the four-character throw-site key that DiagnosticsTests also checks.
            Assert.Equal(4, report.Signature2.Length);
            Assert.StartsWith("System.InvalidOperationException: report me", report.ExceptionDetail);
            Assert.Equal(typeof(CrashReportManager).Assembly.GetName().Version.ToString(), report.Version);
            // The client id comes from the stored instance GUID, so both reports share it, while
            // each report gets a new ClientReportId.
            Assert.NotEqual(Guid.Empty, new Guid(report.ClientId));
            Assert.Equal(report.ClientId, store.Reports[1].ClientId);
            Assert.NotEqual(report.ClientReportId, store.Reports[1].ClientReportId);
            Assert.Equal("Word", report.AdditionalMetadata["OfficeApplicationName"]);
            Assert.Equal("14.0", report.AdditionalMetadata["OfficeApplicationVersion"]);
            Assert.Equal("Embedded", report.AdditionalMetadata["OfficeInvocationContext"]);
            Assert.Equal("Startup", report.AdditionalMetadata["LifecycleEvents"]);
        }

        [Fact]
        public void IgnoredTypesAreOnlyLoggedAndReportOfAValueGivesTheDefault()
        {
            // The listener is at Error level because the manager logs every exception before it
            // decides whether to store a report.
            using (var log = new CapturingListener(LogLevel.Error))
            {
                ExceptionUtilities.Report(() => { throw new IgnoredException(); });
                ExceptionUtilities.Report(() => { throw new IgnoredSubclassException(); });

                Assert.Empty(store.Reports);
                Assert.Contains("IgnoredSubclassException", log.Text);
            }
            // Report<int> returns default(int), 0, when the delegate throws; this exception type
            // is not ignored, so exactly one report is stored.
            Assert.Equal(0, ExceptionUtilities.Report<int>(() => { throw new InvalidOperationException(); }));
            Assert.Single(store.Reports);
        }

        [Fact]
        public void CheckSettingsReportsARegistryErrorAndReturnsWhatItRepaired()
        {
            // Writes a 10-byte Settings value for Word 14 under HKCU; the test expects
            // CheckSettings to report an IndexOutOfRangeException and return None, with nothing
            // repaired.
            string word = @"SOFTWARE\Microsoft\Office\14.0\Word\Data";
            RegistryAccess.SetValue(RegistryHive.CurrentUser, word, "Settings", new byte[10]);
            try
            {
                Assert.Equal(OfficeRegistryChange.None, RegistryConfigurator.CheckSettings(OfficeRegistryChange.All, 14));
                Assert.Equal("System.IndexOutOfRangeException", Assert.Single(store.Reports).Signature1);
            }
            finally
            {
                // Deletes the whole 14.0 tree; false keeps it from throwing if the key is already
                // gone.
                Registry.CurrentUser.DeleteSubKeyTree(@"SOFTWARE\Microsoft\Office\14.0", false);
            }
        }
    }
}
