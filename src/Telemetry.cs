using System;

using System.IO;

using PeldaDex.Common.IO;

using CloudConnectTelemetry.Office;
using ProtoBuf;

namespace PeldaDex.Common
{
    /// <summary>
    /// Buffers serialized telemetry events in memory and appends them to a shared file in the temp
    /// folder once the buffer reaches CacheSizeLimit bytes or when FlushData is called.
    /// </summary>
    public class Telemetry
    {
        #region static methods
        /// <summary>
        /// Static Instance to create instance for mocking
        /// </summary>
        public static Telemetry Instance = new Telemetry();

        /// <summary>
        /// Static method to enable/disable Telemetry. 
        /// Default to false.
        /// </summary>
        public static bool Enabled { get; set; }

        /// <summary>
        /// Convert DataTime to UnixTime
        /// </summary>
        public static long ToUnixTime(DateTime value)
        {
            // Milliseconds since the epoch. The DateTime Kind is ignored, so callers pass UTC, as
            // Write(ITelemetryEvent) does.
            return (long)(value - unixBase).TotalMilliseconds;
        }
        #endregion

        #region private fields data structures
        /// <summary>
        /// Limit on the number of bytes cached in the memory stream
        /// </summary>
        private const int CacheSizeLimit = 8192;
        private const string TelemetryFileName = "Google-CloudConnect-Telemetry.dat";

        /// <summary>
        /// Memory stream to collect telemetry data before writing to the disk
        /// </summary>
        private static MemoryStream memStream = new MemoryStream();

        private static RecordIoWriter recordWriter = new RecordIoWriter(memStream);

        /// <summary>
        /// static datastructures for thread-safe access
        /// </summary>
        private readonly static object lockObject = new object();

        private readonly static DateTime unixBase = new DateTime(1970, 1, 1);
        #endregion

        #region private methods
        /// <summary>
        /// Returns path to the Telemetry File
        /// </summary>
        /// <returns>FilePath</returns>
        private static string GetTelemetryFilePath()
        {
            Log.Assert(Enabled, "Bug. We are writing TelemetryData even though it is disabled");
            return Path.Combine(Path.GetTempPath(), TelemetryFileName);
        }

        /// <summary>
        /// Writes the cached data to the disk
        /// </summary>
        private static void WriteToDisk(bool retryFileOpen)
        {
            // The file is opened before the buffer is swapped. If opening fails, buffered events
            // stay in memory for a later attempt instead of being dropped.
            FileStream telemetryFile = OpenTelemetryFileStream(retryFileOpen);
            if (telemetryFile == null)
            {
                // we couldn't open the file for writing
                return;
            }
            
            MemoryStream tempMemStream = null;
            // Swapping under the lock lets writers keep recording into a fresh buffer while the
            // old one is copied to disk without holding the lock.
            lock (lockObject)
            {
                // Switch the memory stream
                tempMemStream = memStream;
                memStream = new MemoryStream();
                recordWriter = new RecordIoWriter(memStream);
            }

            try
            {
                // Appends to the end so the contents of earlier sessions are kept.
                telemetryFile.Seek(0, SeekOrigin.End);

                byte[] buffer = new byte[CacheSizeLimit];
                tempMemStream.Seek(0, SeekOrigin.Begin);
                int bytesRead = tempMemStream.Read(buffer, 0, buffer.Length);
                while (bytesRead > 0)
                {
                    telemetryFile.Write(buffer, 0, bytesRead);
                    bytesRead = tempMemStream.Read(buffer, 0, buffer.Length);
                }
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }

            StreamUtilities.SafeClose(telemetryFile);
            StreamUtilities.SafeClose(tempMemStream);
        }

        /// <summary>
        /// Opens with FileShare.None, so only one process can hold the file at a time. With retries
        /// it makes 10 attempts 10 ms apart, otherwise a single attempt. Returns null on failure
        /// after logging.
        /// </summary>
        private static FileStream OpenTelemetryFileStream(bool retryFileOpen)
        {
            string telemetryFilePath = GetTelemetryFilePath();

            FileStream telemetryFile = null;

            // Access to GoogleTelemetryDat is shared across VSTO extension!
            int retriesCount = retryFileOpen ? 10 : 1;
            try
            {
                telemetryFile = Utilities.RetryDelegate(
                    delegate
                    {
                        return System.IO.File.Open(telemetryFilePath, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
                    },
                    retriesCount,
                    10 /* 10 ms */);
            }
            catch (Exception e)
            {
                Log.Write("Failed to open telemetry file", e);
            }
          return telemetryFile;
        }
        #endregion

        #region Observer Interface
        public static void Write(CloudConnectTelemetry.ITelemetryEvent e)
        {
            Write(DateTime.UtcNow, e.CreateEvent());
        }

        public static void Write(DateTime date, CloudConnectTelemetry.ITelemetryEvent e)
        {
            Write(date, e.CreateEvent());
        }

        private static void Write(DateTime date, TelemetryEvent message)
        {
            // The event is stamped and logged even when telemetry is disabled; only buffering
            // depends on Enabled.
            message.SessionId = SessionId;
            message.Time = ToUnixTime(date);
            Log.Write(LogLevel.Info, delegate
            {
                return string.Format(
                    "Telemetry: {0}",
                    ProtoBufTextFormatter.ToString(message));
            });

            long bufferedLength = 0;
            if (Enabled)
            {
                lock (lockObject)
                {
                    using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                    {
                        Serializer.Serialize(stream, message);
                        byte[] body = stream.ToArray();
                        recordWriter.Write(body, 0, body.Length);
                    }
                    bufferedLength = memStream.Length;
                }
            }

            // The length is read under the lock, but the flush is queued outside it, so several
            // background flushes can be queued for one full buffer. Each later flush may find an
            // empty buffer and append nothing.
            if (Enabled && bufferedLength >= CacheSizeLimit)
            {
                ThreadOperations.RunMethodAsync(delegate
                {
                    WriteToDisk(false);
                });
            }
        }

        /// <summary>
        /// Return FileStream to Telemetry File so info of previous VSTO session can be sent.
        /// </summary>
        /// <returns>FileStream</returns>
        public virtual System.IO.FileStream GetTelemetryStream()
        {
            // The caller owns the returned stream and must close it. While it is open, other
            // writers cannot open the file.
            if (Enabled)
            {
                System.IO.FileStream telemetryFileStream = OpenTelemetryFileStream(true);
                if (telemetryFileStream == null || telemetryFileStream.Length == 0)
                {
                    StreamUtilities.SafeClose(telemetryFileStream);
                    return null;
                }

                return telemetryFileStream;
            }
            else
            {
                return null;
            }
        }

        public static void FlushData()
        {
            if (Enabled)
            {
                WriteToDisk(false);
            }
        }
        #endregion

        /// <summary>
        /// Guid per VSTO session
        /// </summary>
        public readonly static CloudConnectTelemetry.Office.Guid SessionId = new CloudConnectTelemetry.Office.Guid(System.Guid.NewGuid());
    }
}
