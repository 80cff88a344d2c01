using System;

namespace PeldaDex.Common.Exceptions
{
    /// <summary>
    /// Represents an error that occurred during obtaining a lock.
    /// </summary>
    public class LockTimeoutException : Exception
    {
        /// <summary>
        /// Initializes a new instance of the PeldaDex.Common.Exceptions.LockTimeoutException class.
        /// </summary>
        public LockTimeoutException() { }
    }
}
