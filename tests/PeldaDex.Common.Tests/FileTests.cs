/*
 * Tests the file helpers, each in a temp folder of its own: FileUtilities.Open keeps retrying a
 * locked file until its timeout but fails at once on a missing one, RetryDelegate calls a failing
 * delegate up to a set count, and the tests also cover unique names, hashing, temp copies,
 * deletion and LocalFileStorage paths.
 */
using System;
using System.Diagnostics;
using System.IO;
using PeldaDex.Common.Exceptions;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class FileTests
    {
        [Fact]
        public void OpenWaitsForALockedFileButNotForAMissingOne()
        {
            using (var folder = new TempFolder())
            {
                var file = new FileInfo(folder.File("locked"));
                var timer = Stopwatch.StartNew();
                // FileShare.None holds an exclusive lock while Open is given 300 ms, so Open
                // should throw LockTimeoutException only after at least 300 ms.
                using (file.Open(FileMode.Create, FileAccess.ReadWrite, FileShare.None))
                {
                    Assert.Throws<LockTimeoutException>(() => FileUtilities.Open(
                        file, FileMode.Open, FileAccess.Read, FileShare.Read, TimeSpan.FromMilliseconds(300)));
                }
                Assert.True(timer.ElapsedMilliseconds >= 300);

                timer.Restart();
                // A missing file should fail with FileNotFoundException at once; the 1000 ms bound
                // is far below the 5 s timeout.
                Assert.Throws<FileNotFoundException>(() => FileUtilities.Open(
                    new FileInfo(folder.File("missing")), FileMode.Open, FileAccess.Read, FileShare.Read, TimeSpan.FromSeconds(5)));
                Assert.True(timer.ElapsedMilliseconds < 1000);
            }
        }

        [Fact]
        public void RetryDelegateRetriesUntilTheLastAttempt()
        {
            int calls = 0;
            // Attempt count 3: calls 1 and 2 throw, call 3 returns 3, which RetryDelegate passes
            // back.
            Assert.Equal(3, Utilities.RetryDelegate(() =>
            {
                if (++calls < 3) throw new IOException("busy");
                return calls;
            }, 3, 1));

            calls = 0;
            // With 4 attempts that all throw, the last IOException comes out after exactly 4
            // calls.
            Assert.Throws<IOException>(() => Utilities.RetryDelegate(() =>
            {
                calls++;
                throw new IOException("busy");
            }, 4, 1));
            Assert.Equal(4, calls);
        }

        [Fact]
        public void NamesHashesCopiesAndDeletes()
        {
            using (var folder = new TempFolder())
            {
                byte[] data = { 1, 2, 3, 4, 5 };
                File.WriteAllBytes(folder.File("report.docx"), data);

                // report.docx already exists, so the unique name is "report (2).docx", returned as
                // a full path in the folder.
                Assert.Equal(folder.File("report (2).docx"), Utilities.GetUniqueFilename("report.docx", folder.Path));
                // Hashing the bytes and hashing a file holding the same bytes give equal results.
                Assert.Equal(Utilities.GetHash(data), Utilities.GetHash(folder.File("report.docx")));
                Assert.Equal("7CFDD07889B3295D6A550914AB35E068", Utilities.GetHashAsString(data));

                string copy = Utilities.CopyToTempFile(folder.File("report.docx"));
                Assert.Equal(data, File.ReadAllBytes(copy));
                // SafeDelete removes a file here, and a directory with content in it further down.
                Utilities.SafeDelete(copy);
                Assert.False(File.Exists(copy));

                Directory.CreateDirectory(folder.File("sub"));
                File.WriteAllBytes(Path.Combine(folder.File("sub"), "inner"), data);
                Utilities.SafeDelete(folder.File("sub"));
                Assert.False(Directory.Exists(folder.File("sub")));
            }
        }

        [Fact]
        public void LocalFileStorageCreatesTheFolderOfAPath()
        {
            // GetRealPath creates the folder for the path; the finally removes only that folder,
            // which must then be empty.
            string path = LocalFileStorage.GetRealPath("peldadex-test", "state.dat");
            try
            {
                Assert.Equal("state.dat", Path.GetFileName(path));
                Assert.True(Directory.Exists(Path.GetDirectoryName(path)));
                Assert.StartsWith(LocalFileStorage.GetRootPath(), path);
            }
            finally
            {
                Directory.Delete(Path.GetDirectoryName(path));
            }
        }
    }
}
