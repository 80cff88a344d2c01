using System;

namespace PeldaDex.Common
{
    /// <summary>
    /// An abstraction of time.
    /// </summary>
    public interface IClock
    {
        /// <summary>
        /// Returns a UTC representation of the current time.
        /// </summary>
        DateTime UtcNow { get; }
    }
}
