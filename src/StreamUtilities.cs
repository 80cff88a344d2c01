/*
 * Copies bytes between streams. The five-argument Transfer copies a whole source into a target in
 * 4096-byte blocks and disposes both streams. After each block it may report progress and checks
 * for cancellation. The four-argument overload copies exactly length bytes, disposes neither
 * stream and throws on an early end of input. SafeClose closes a stream and ignores any error.
 */
using System;
using System.IO;

using CancelContext = PeldaDex.Common.Progress.CancelContext;

namespace PeldaDex.Common
{
    public class StreamUtilities
    {
        /// <summary>
        /// The default ReportingStep is 0, which means that we will report after each block transferred.
        /// </summary>
        public static void Transfer(Stream source, Stream target)
        {
            Transfer(source, target, 0, null, null);
        }

        public static void Transfer(Stream source, Stream target, int reportingStep, Common.CommonTypes.Action<long, long> reportingDelegate, CancelContext cancel)
        {
            Utilities.ThrowIfNull(source, "source");
            Utilities.ThrowIfNull(target, "target");
            using (source)
            using (target)
            {
                // Read before the copy starts, so the source must support Length; a non-seekable
                // stream throws here before anything is written, and both streams are disposed.
                long length = source.Length;

                byte[] buffer = new byte[4096];

                int read;
                long written = 0, lastReported = 0;

                while ((read = source.Read(buffer, 0, buffer.Length)) != 0)
                {
                    target.Write(buffer, 0, read);
                    written += read;

                    // Report the progress only at defined step.
                    if (reportingDelegate != null && lastReported + reportingStep <= written)
                    {
                        reportingDelegate(written, length);
                        // A report is made once at least reportingStep bytes have passed since the
                        // last one. With step 10000 and full blocks, reports come at 12288 and
                        // then 24576; with step 0, every block reports.
                        lastReported = written;
                    }

                    // Cancellation is checked only after a block is written, so the bytes already
                    // copied stay in the target, and the using blocks still dispose both streams.
                    if (cancel != null && cancel.IsCanceled)
                    {
                        throw new OperationCanceledException();
                    }
                }
                target.Flush();
            }
        }

        public static void Transfer(Stream input, Stream output, int length, int bufferSize)
        {
            byte[] buffer = new byte[bufferSize];
            int read = 0;

            while (read < length)
            {
                int writeCount = Math.Min(buffer.Length, length - read);
                int readCount = 0;
                // Read may return fewer bytes than asked, so it is repeated until the block is
                // full. With length 10000 and bufferSize 4096, the blocks are 4096, 4096 and 1808.
                while (readCount < writeCount)
                {
                    int chunk = input.Read(buffer, readCount, writeCount - readCount);
                    if (chunk <= 0)
                    {
                        throw new IOException("Unexpected EOF");
                    }
                    readCount += chunk;
                }

                output.Write(buffer, 0, writeCount);
                read += writeCount;
            }
        }

        /// <summary>
        /// A null stream is ignored and any exception from Close is swallowed, so this can be used
        /// in cleanup paths.
        /// </summary>
        public static void SafeClose(Stream stream)
        {
            if (stream != null)
            {
                try
                {
                    stream.Close();
                }
                catch
                {
                }
            }
        }
    }
}
