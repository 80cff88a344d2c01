using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using PeldaDex.Common.Exceptions;

namespace PeldaDex.Common
{
    /// <summary>
    /// Implementation of file methods that expands on what the system offers.
    /// </summary>
    public static class FileUtilities
    {
        #region Static methods

        private const int RetryMillis = 10;

        /// <summary>
        /// Tries to open a file. If it fails, it will wait a certain amount
        /// of time and retry periodically.
        /// </summary>
        /// <param name="file">File you want to open</param>
        /// <param name="mode">Opening mode</param>
        /// <param name="access">Access mode</param>
        /// <param name="share">Share mode</param>
        /// <param name="timeout">Timeout period</param>
        /// <exception cref="PeldaDex.Common.Exceptions.LockTimeoutException">If the file cannot be opened before timeout</exception>
        /// <returns>A stream to the file</returns>
        public static FileStream Open(FileInfo file, FileMode mode, FileAccess access, FileShare share, TimeSpan timeout)
        {
            // This uses wall-clock time, so changing the system clock stretches or shortens the
            // wait. A zero or negative timeout still tries once, because this is a do-while loop.
            DateTime endTime = DateTime.Now + timeout;
            do
            {
                try
                {
                    return file.Open(mode, access, share);
                }
                catch (IOException ioe)
                {
                    // Only sharing and lock violations are retried. Any other IOException, and
                    // every non-IO exception, propagates at once.
                    if (IsLockException(ioe))
                    {
                        Thread.Sleep(RetryMillis);
                    }
                    else
                    {
                        throw;
                    }
                }
            } while (DateTime.Now < endTime);

            // Thrown only after at least one failed attempt that was caused by a lock.
            throw new LockTimeoutException();
        }

        /// <summary>
        /// Determines if an Exception is an IOException due to a lock file
        /// </summary>
        /// <param name="x">Exception to inspect</param>
        /// <returns>True if it is an IOException due to a locked file</returns>
        public static bool IsLockException(IOException x)
        {
            int hr = Marshal.GetHRForException(x);
            // An HRESULT built from a Win32 error keeps that error code in its low 16 bits.
            hr &= 0xFFFF; // lower 16 bits is error code
            return hr == 32 || hr == 33; // ERROR_SHARING_VIOLATION = 32;  ERROR_LOCK_VIOLATION = 33;
        }
        #endregion
    }
}
