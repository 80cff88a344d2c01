/*
 * Tests PatchUtilities and the patch format. A diff then patch must rebuild the new file,
 * compressed or not, with a small patch and a known header, and a diff over a longer existing
 * patch file must leave only the new patch. A patch with an unknown header is rejected and a
 * cancelled diff stops. Hand-written BmDiff records test references into the output itself, and
 * VarInt is checked byte by byte.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using PeldaDex.Common.Diff;
using PeldaDex.Common.IO;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class PatchTests
    {
        /// <summary>
        /// An old file of 200 KB and a new one that keeps most of it: a changed start, a block
        /// dropped, a block inserted and a new tail.
        /// </summary>
        private static void WriteFiles(TempFolder folder)
        {
            // Seed 7 gives the same bytes on every run.
            var random = new Random(7);
            byte[] old = new byte[200000];
            random.NextBytes(old);
            byte[] inserted = new byte[3000];
            random.NextBytes(inserted);

            // New file: inserted[0..500), old[500..60500), inserted[500..3000),
            // old[70000..200000), inserted[0..100), 193,100 bytes in all; old[60500..70000) is
            // dropped.
            var changed = new MemoryStream();
            changed.Write(inserted, 0, 500);
            changed.Write(old, 500, 60000);
            changed.Write(inserted, 500, 2500);
            changed.Write(old, 70000, 130000);
            changed.Write(inserted, 0, 100);
            File.WriteAllBytes(folder.File("old"), old);
            File.WriteAllBytes(folder.File("new"), changed.ToArray());
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void DiffThenPatchGivesBackTheNewFile(bool compressed)
        {
            using (var folder = new TempFolder())
            {
                WriteFiles(folder);
                IDiffUtility diff = new PatchUtilities(compressed);
                var progress = new List<float>();

                // progress.Add collects each reported fraction; the last one must be 1.
                diff.Diff(folder.File("old"), folder.File("new"), folder.File("patch"), progress.Add, new Progress.CancelContext());
                diff.Patch(folder.File("old"), folder.File("out"), folder.File("patch"), null, null);

                Assert.Equal(File.ReadAllBytes(folder.File("new")), File.ReadAllBytes(folder.File("out")));
                // Only 3,100 bytes are new, so the patch must stay under a tenth of the new file's
                // 193,100 bytes.
                Assert.True(new FileInfo(folder.File("patch")).Length < new FileInfo(folder.File("new")).Length / 10);
                // The first 8 bytes of the patch, read as ASCII, tell the compressed form from the
                // plain one.
                Assert.Equal(compressed ? "GBDIFF5z" : "GBDIFF50", Encoding.ASCII.GetString(File.ReadAllBytes(folder.File("patch")), 0, 8));
                Assert.Equal(1f, progress[progress.Count - 1]);
            }
        }

        [Fact]
        public void DiffOverALongerFileWritesOnlyTheNewPatch()
        {
            using (var folder = new TempFolder())
            {
                WriteFiles(folder);
                new PatchUtilities(true).Diff(folder.File("old"), folder.File("new"), folder.File("fresh"), null, null);
                // The 300,000 bytes already there are more than the patch, so any leftover would
                // make the file differ from "fresh".
                File.WriteAllBytes(folder.File("patch"), new byte[300000]);

                new PatchUtilities(true).Diff(folder.File("old"), folder.File("new"), folder.File("patch"), null, null);

                Assert.Equal(File.ReadAllBytes(folder.File("fresh")), File.ReadAllBytes(folder.File("patch")));
                // A default-constructed utility also applies the compressed patch.
                new PatchUtilities().Patch(folder.File("old"), folder.File("out"), folder.File("patch"), null, null);
                Assert.Equal(File.ReadAllBytes(folder.File("new")), File.ReadAllBytes(folder.File("out")));
            }
        }

        [Fact]
        public void PatchRejectsAnUnknownHeaderAndDiffStopsWhenCancelled()
        {
            using (var folder = new TempFolder())
            {
                WriteFiles(folder);
                File.WriteAllText(folder.File("patch"), "NOTADIFF and more");
                var utility = new PatchUtilities();

                Assert.Throws<IOException>(() => utility.Patch(folder.File("old"), folder.File("out"), folder.File("patch"), null, null));
                // IsCanceled is already set before the diff starts, so it should throw
                // OperationCanceledException.
                Assert.Throws<OperationCanceledException>(() => utility.Diff(
                    folder.File("old"), folder.File("new"), folder.File("patch"), null, new Progress.CancelContext { IsCanceled = true }));
            }
        }

        /// <summary>
        /// Builds a patch by hand: the writer and the raw bytes share one stream, so raw data
        /// written straight to it follows its record; the stream is then rewound and applied to the
        /// reference in memory.
        /// </summary>
        private static byte[] Apply(byte[] reference, CommonTypes.Action<BmDiffWriter, Stream> write)
        {
            var patch = new MemoryStream();
            write(new BmDiffWriter(patch, 7), patch);
            patch.Position = 0;
            var output = new MemoryStream();
            new PatchUtilities().Patch(patch, new BmDiffReader(patch), new MemoryStream(reference), output, null, null);
            return output.ToArray();
        }

        [Fact]
        public void SelfReferenceRepeatsAPatternAndAReferencePastTheBaseIsRejected()
        {
            byte[] reference = Encoding.ASCII.GetBytes("XYZ");

            byte[] repeated = Apply(reference, (writer, patch) =>
            {
                // A raw record of 2 bytes, then the bytes "AB" themselves.
                writer.WriteRawRecord(2);
                patch.Write(Encoding.ASCII.GetBytes("AB"), 0, 2);
                // Offsets from the base's length on point into the output: 3 is its first byte.
                writer.WriteReferenceRecord(5, 3);
            });

            // Length 5 from offset 3 copies output bytes while the output grows: "AB" becomes
            // "ABABABA".
            Assert.Equal("ABABABA", Encoding.ASCII.GetString(repeated));
            // Offset 1 with length 7 runs past the 3-byte base into output that is still empty,
            // and the test expects IndexOutOfRangeException.
            Assert.Throws<IndexOutOfRangeException>(() => Apply(reference, (writer, patch) => writer.WriteReferenceRecord(7, 1)));
        }

        [Fact]
        public void VarIntUsesSevenBitsAByte()
        {
            var stream = new MemoryStream();

            // 300 is binary 1 0010 1100: the low seven bits give 0x2C, plus the continuation bit
            // 0x80 makes 0xAC, then 300 >> 7 = 2 is the last byte; 2 bytes are written.
            Assert.Equal(2, VarInt.WriteVarInt(stream, 300));
            Assert.Equal(new byte[] { 0xAC, 0x02 }, stream.ToArray());
            stream.Position = 0;
            Assert.Equal(300, VarInt.ReadVarInt(stream));
        }
    }
}
