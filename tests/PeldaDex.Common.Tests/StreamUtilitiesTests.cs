/*
 * Tests StreamUtilities.Transfer: a full copy with progress reports, cancellation through a
 * CancelContext, and an exact-length transfer that fails on a source that is too short.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class StreamUtilitiesTests
    {
        [Fact]
        public void TransferCopiesAllBytesAndReportsProgress()
        {
            byte[] data = new byte[10000];
            new Random(1).NextBytes(data);
            var target = new MemoryStream();
            var reports = new List<long>();

            // The callback records length minus written, the bytes still to go; 10,000 bytes give
            // three reports, the last one zero.
            StreamUtilities.Transfer(new MemoryStream(data), target, 0, (written, length) => reports.Add(length - written), null);

            Assert.Equal(data, target.ToArray());
            Assert.Equal(3, reports.Count);
            Assert.Equal(0, reports[2]);
        }

        [Fact]
        public void TransferStopsOnceCancelledAndExactTransferFailsOnAShortSource()
        {
            var cancel = new Progress.CancelContext();
            var target = new MemoryStream();

            // The callback sets IsCanceled on its first report, and Transfer then throws
            // OperationCanceledException.
            Assert.Throws<OperationCanceledException>(() => StreamUtilities.Transfer(
                new MemoryStream(new byte[10000]), target, 0, (written, length) => cancel.IsCanceled = true, cancel));
            Assert.Throws<IOException>(() => StreamUtilities.Transfer(new MemoryStream(new byte[10]), new MemoryStream(), 11, 4));
        }
    }
}
