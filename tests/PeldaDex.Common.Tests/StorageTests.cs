/*
 * Tests round-trip protobuf records through the file-backed persistent table. They open a fresh
 * FilePersistenceManager for every access, so only data that reached disk can come back. They also
 * check that a table instance holding an out-of-date view of a shard cannot overwrite it, and that
 * a shard file cannot be read under another name.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PeldaDex.Common.Storage;
using PeldaDex.Common.Storage.File;
using ProtoBuf;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class StorageTests
    {
        [ProtoContract]
        public class Record
        {
            [ProtoMember(1)]
            public string Name { get; set; }

            [ProtoMember(2)]
            public int Count { get; set; }
        }

        /// <summary>
        /// Each call builds a new manager over the same folder, so two calls share files but no
        /// in-memory state.
        /// </summary>
        private static IPersistentTable<Record> Table(TempFolder folder)
        {
            return new FilePersistenceManager(new DirectoryInfo(folder.Path)).GetTable<Record>("records");
        }

        [Fact]
        public void RecordsSetThroughOneTableComeBackThroughAnother()
        {
            using (var folder = new TempFolder())
            {
                Assert.Empty(Table(folder).GetRecords("shard"));
                Table(folder).SetRecords("shard", new[] { new Record { Name = "a", Count = 1 }, new Record { Name = "b", Count = 2 } });

                List<Record> records = Table(folder).GetRecords("shard").ToList();

                Assert.Equal(new[] { "a", "b" }, records.Select(r => r.Name));
                Assert.Equal(new[] { 1, 2 }, records.Select(r => r.Count));
            }
        }

        [Fact]
        public void AStaleWriteAndAShardFileUnderAnotherNameAreRejected()
        {
            using (var folder = new TempFolder())
            {
                // Both instances read the shard once, but only other writes it, twice, which
                // leaves stale with an outdated view.
                var stale = Table(folder);
                var other = Table(folder);
                Assert.Empty(stale.GetRecords("shard"));
                other.SetRecords("shard", new[] { new Record { Name = "first" } });
                other.SetRecords("shard", new[] { new Record { Name = "second" } });

                // The rejected write leaves the file holding other's last write, as the next line
                // checks.
                Assert.Throws<InconsistentPersistenceException>(() => stale.SetRecords("shard", new Record[0]));
                Assert.Equal("second", Table(folder).GetRecords("shard").Single().Name);

                // Shard files live at records/shard under the folder; a byte-for-byte copy named
                // copy fails to read, so a file's content is bound to its shard name.
                File.Copy(Path.Combine(folder.Path, "records", "shard"), Path.Combine(folder.Path, "records", "copy"));
                Assert.Throws<IOException>(() => Table(folder).GetRecords("copy"));
            }
        }
    }
}
