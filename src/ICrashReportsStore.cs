using System.Collections.Generic;
using PeldaDex.Common.Entities;

namespace PeldaDex.Common
{
    /// <summary>
    /// A common interface for a basic database of CrashReports.
    /// </summary>
    public interface ICrashReportsStore
    {
        /// <summary>
        /// Adds a crash report to the data store.
        /// </summary>
        /// <param name="crashReport">The crash report to store.</param>
        void AddCrashReport(CrashReport crashReport);

        /// <summary>
        /// Removes a crash report from the data store.
        /// </summary>
        /// <param name="crashReport">The crash report to store</param>
        void RemoveCrashReport(CrashReport crashReport);

        /// <summary>
        /// Gets a collection of crash reports from the data store.
        /// </summary>
        /// <returns>A collection of crash reports.</returns>
        IEnumerable<CrashReport> GetCrashReports();
    }
}
