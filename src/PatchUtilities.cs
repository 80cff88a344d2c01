using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.IO.Compression;

using PeldaDex.Common.Diff;

namespace PeldaDex.Common
{
    public class PatchUtilities : IDiffUtility
    {
        /// <summary>
        /// Page size is 64 KiB; it is used both for paging the files and as the copy buffer size.
        /// </summary>
        private const int PageSize = 0x10000;
        private const int WindowSize = 0x400;
        /// <summary>
        /// Both headers are 8 ASCII bytes. Patch reads exactly 8 bytes and compares them against
        /// these strings.
        /// </summary>
        private const string HeaderUncompressed = "GBDIFF50";
        private const string HeaderCompressed = "GBDIFF5z";

        private static readonly QuickDiff<byte> ByteDiff = new QuickDiff<byte>();

        private bool compressionEnabled = true;
        
        public PatchUtilities() : this (true) { }
        public PatchUtilities(bool compressionEnabled) { this.compressionEnabled = compressionEnabled; }

        /// <summary>
        /// Generates a binary diff patch
        /// </summary>
        /// <param name="oldFile">The path to the original file to be patched</param>
        /// <param name="newFile">The path to the patched file to be made</param>
        /// <param name="patchFile">The path to the file that will contain the patch</param>
        public void Diff(
            string oldFile, 
            string newFile, 
            string patchFile, 
            Progress.ProgressCallback progress, 
            Progress.CancelContext cancel)
        {
            // Input (old) and output (new)
            using (FileStream input = File.OpenRead(oldFile), output = File.OpenRead(newFile))

            // Output (patch)
            using (FileStream patch = File.Open(patchFile, FileMode.Create))
            {
                // Write header
                patch.Write(Encoding.ASCII.GetBytes(
                    compressionEnabled ? HeaderCompressed : HeaderUncompressed), 0, 8);

                // Output wrapper
                Stream writable = patch;
                // The header is always written uncompressed. Only the record stream that follows
                // it is gzip-compressed.
                if (compressionEnabled)
                    writable = new GZipStream(patch, CompressionMode.Compress);


                // The paged lists don't actually require seeking for any functionality but meh...

                // Diff engine (byte lists)
                var a = new PagedFileByteList(input, PageSize);
                // The new file is indexed by bytes, and its Count goes into the writer so the
                // reader knows the total output length.
                var b = new PagedFileByteList(output, PageSize);

                // Create & setup the patch file
                var writer = new BmDiffWriter(writable, b.Count);

                // Find matching blocks and create a diff
                // WindowSize determines the size of the blocks we look for. The smaller
                // the file, the smaller this should be for higher diff ratio. Too small
                // of a WindowSize and the performance slows to a crawl.
                var matches = ByteDiff.ConsolidateMatches(
                    ByteDiff.FindMatches(a, b, value => value, (b1, b2) => b1 == b2, WindowSize, cancel));

                // Create the diff
                this.Diff(matches, output, writable, writer, progress, cancel);

                // Finish off diff stream
                writable.Close();
            }
        }

        /// <summary>
        /// Matches must come in ascending RightPosition order. Gaps between matches become RAW
        /// records and each match becomes a back-reference.
        /// </summary>
        public void Diff(
            IEnumerable<QuickDiff<byte>.Match> matches,
            Stream input,
            Stream output,
            BmDiffWriter writer,
            Progress.ProgressCallback progress,
            Progress.CancelContext cancel)
        {
            int pos = 0;
            foreach (var i in matches)
            {
                if (pos == 0 && progress != null)
                {
                    // We don't know how long it will take to match bytes (file sizes differ), so
                    // we have to guess at it.  Here we're hoping that the matching part will take
                    // 20%; the rest of the range is used while writing the records.
                    progress(.2f);
                    // From here on, reported progress falls in the range 0.2 to 1.0, for example
                    // pos/len = 0.5 becomes 0.5*0.8+0.2 = 0.6.
                    progress = Progress.Scale(progress, .2f, .8f);
                }
                Log.Write(LogLevel.Debug, "Match: {0}", i);
                if (pos < i.RightPosition)
                {
                    // We've got a gap to fill with this match
                    var recordLength = i.RightPosition - pos;
                    writer.WriteRawRecord(recordLength);
                    // The input is reseeked on every gap because the transfers and the matching
                    // can leave its position anywhere.
                    input.Seek(pos, SeekOrigin.Begin);
                    StreamUtilities.Transfer(input, output, recordLength, PageSize);
                }

                // Write backref
                writer.WriteReferenceRecord(i.Length, i.LeftPosition);
                pos = i.RightPosition + i.Length;

                // Progress is measured by how much of the new file is covered so far.
                if (progress != null) progress((float)pos / input.Length);
                if (cancel != null && cancel.IsCanceled) throw new OperationCanceledException();
            }

            // Output right file tail, if needed
            if (input.Length > pos)
            {
                // The length of the next RAW
                var rawLength = (int)input.Length - pos; // Length should always fit in an int for now.
                // If nothing matched, this one record holds the whole new file as RAW data.
                writer.WriteRawRecord(rawLength);

                // Dump the bytes
                input.Seek(pos, SeekOrigin.Begin);
                StreamUtilities.Transfer(input, output, rawLength, PageSize);
            }

            if (progress != null) progress(1f);
        }

        /// <summary>
        /// Applies a patch
        /// </summary>
        /// <param name="leftFile">The original file to patch</param>
        /// <param name="rightFile">Where to output the patched file</param>
        /// <param name="patchFile">Patch data file</param>
        /// 
        public void Patch(string leftFile, string rightFile, string patchFile, Progress.ProgressCallback progress, Progress.CancelContext cancel)
        {
            // FileMode.Create truncates any existing output, so a leftover longer file cannot
            // leave trailing bytes behind.
            using (var reference = File.OpenRead(leftFile))
            using (var diff = File.OpenRead(patchFile))
            using (var output = File.Open(rightFile, FileMode.Create))
            {
                 Stream patch = diff;

                byte[] header = new byte[8];
                // Any header that is not one of the two known values is rejected, including a
                // short read.
                diff.Read(header, 0, 8);
                string headerString = Encoding.ASCII.GetString(header);
                if (headerString == HeaderCompressed)
                {
                    patch = new GZipStream(diff, CompressionMode.Decompress);
                }
                else if (headerString != HeaderUncompressed)
                {
                    throw new IOException("Unrecognized patch header: " + headerString);
                }

                Patch(patch, new BmDiffReader(patch), reference, output, progress, cancel);
            }
        }

        /// <summary>
        /// An offset below the reference length points into the old file; anything at or above it
        /// points into the output already written, counted from the reference length.
        /// </summary>
        public void Patch(Stream input, BmDiffReader reader, Stream reference, Stream output, Progress.ProgressCallback progress, Progress.CancelContext cancel)
        {
            int outputLen = 0;
            while (reader.HasMoreRecords)
            {
                if (cancel != null && cancel.IsCanceled) throw new OperationCanceledException();
                if (progress != null) progress((float)outputLen / reader.Length);

                // Read command
                var record = reader.ReadRecord();
                
                // NOTE: The logging for this assumes that the record will always be smaller
                // than 32-bits. I think thats a fairly safe assumption, but its a bit nasty
                // if it isn't.
                if (record.Type == BmDiffRecordType.Raw)
                {
                    // RAW record, just write bytes to output
                    Log.Write(LogLevel.Debug, "{0:x8} RAW  {1:x8}", outputLen, record.Length);
                    StreamUtilities.Transfer(input, output, record.Length, PageSize);
                }
                else if (record.Offset < reference.Length)
                {
                    // DICT record, i.e. ref to original file
                    Log.Write(LogLevel.Debug, "{0:x8} DICT {1:x8} at {2:x8}", outputLen, record.Length, record.Offset);
                    // A reference must lie wholly inside the base. For example, offset 10 and
                    // length 20 against a 25-byte base is rejected.
                    if (record.Offset + record.Length > reference.Length)
                    {
                        throw new IndexOutOfRangeException(
                            "Reference outside of base: " + record.Offset + record.Length);
                    }
                    reference.Seek(record.Offset, SeekOrigin.Begin);
                    StreamUtilities.Transfer(reference, output, record.Length, PageSize);
                }
                else
                {
                    // SELF record, i.e. ref to data in the new file
                    // This exists to handle runs of like data, as well as repeating patterns
                    // ex. BABABABA would be RAW(B), SELF(BA, 0, 3) allowing for better compression.
                    int start = record.Offset - (int)reference.Length;
                    Log.Write(LogLevel.Debug, "{0:x8} SELF {1:x8} at {2:x8}", outputLen, record.Length, start);
                    // A self reference may only start inside output that is already written, and
                    // it may run past it to express a repeating pattern.
                    if (start >= outputLen)
                    {
                        throw new IndexOutOfRangeException("Invalid output source offset");
                    }

                    if (start + record.Length <= outputLen)
                    {
                        CopySelf(output, start, record.Length, 1);
                    }
                    else
                    {
                        // An overlapping run is copied whole periods at a time and then a partial
                        // remainder. For example, start 0, outputLen 2, length 7 gives 3 copies of
                        // 2 bytes, then 1 byte.
                        int maxLen = outputLen - start;
                        int copied = CopySelf(output, start, maxLen, record.Length / maxLen);
                        CopySelf(output, start + copied, record.Length - copied, 1);
                    }
                }
                outputLen += record.Length;
            }

            if (progress != null) progress(1);
        }

        /// <summary>
        /// Writes at the stream's current end while reading from earlier in the same stream, so the
        /// position is saved and restored around every read.
        /// </summary>
        private static int CopySelf(Stream stream, int start, int length, int times)
        {
            int read = 0;
            int written = 0;

            byte[] data = new byte[PageSize];

            for (int i = 0; i < times; ++i)
            {
                for (int pos = 0; pos < length; pos += read)
                {
                    // Data that fits in one page is read once and rewritten for each repeat;
                    // larger spans have to be reread page by page.
                    if (i == 0 || length > PageSize)
                    {
                        long base_ = stream.Position;
                        stream.Seek(start + pos, SeekOrigin.Begin);
                        read = Math.Min(length - pos, PageSize);
                        stream.Read(data, 0, read);
                        stream.Seek(base_, SeekOrigin.Begin);
                    }
                    stream.Write(data, 0, read);
                    written += read;
                }
            }

            return written;
        }
    }
}
