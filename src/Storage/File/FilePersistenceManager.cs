/*
 * Stores each table as a directory under the root and each shard as a file inside it. A shard file
 * holds a length-prefixed protobuf header followed by length-prefixed records. GetRecords reads a
 * shard and remembers the version in its header. SetRecords compares that remembered version with
 * the file's header before rewriting the file with the version raised by one. A write fails with
 * InconsistentPersistenceException when the shard changed after this table object last read or
 * wrote it.
 */
namespace PeldaDex.Common.Storage.File {
  using ProtoBuf;
  using System;
  using System.Collections.Generic;
  using System.IO;

  /// <summary>
  /// Implements IPersistenceManager using files on a local file system. 
  /// </summary>
  public class FilePersistenceManager : IPersistenceManager {
    private readonly DirectoryInfo rootDirectory;

    public FilePersistenceManager(DirectoryInfo rootDirectory) {
      this.rootDirectory = rootDirectory;
    }

    /// <summary>
    /// GetDirectories takes the table name as a search pattern and the first match is used; when
    /// nothing matches, the subdirectory is created.
    /// </summary>
    public IPersistentTable<T> GetTable<T>(string table) {
      var directories = rootDirectory.GetDirectories(table);
      DirectoryInfo directory;
      if (directories.Length == 0) {
        directory = rootDirectory.CreateSubdirectory(table);
      } else {
        directory = directories[0];
      }
      return new FilePersistentTable<T>(table, directory);
    }

    private static readonly TimeSpan ReadLockTimeout = new TimeSpan(0, 0, 1);
    private static readonly TimeSpan WriteLockTimeout = new TimeSpan(0, 0, 1);

    /// <summary>
    /// Implements IPersistentTable<T> using protocol buffers and files on a local file system.
    /// </summary>
    /// <typeparam name="T">The type of data to store and retrieve</typeparam>
    private class FilePersistentTable<T> : IPersistentTable<T> {
      /// <summary>
      /// Holds the last version this table object saw for each shard, set by both GetRecords and
      /// SetRecords; a shard missing here is written without any version check.
      /// </summary>
      private readonly IDictionary<string, long> shardVersions = new Dictionary<string, long>();
      private readonly string tableName;
      private readonly DirectoryInfo directory;

      internal FilePersistentTable(string tableName, DirectoryInfo directory) {
        this.tableName = tableName;
        this.directory = directory;
      }

      public IEnumerable<T> GetRecords(string shard) {
        using (var fileStream = FileUtilities.Open(GetFile(shard),
                                                   FileMode.OpenOrCreate,
                                                   FileAccess.Read,
                                                   FileShare.Read,
                                                   ReadLockTimeout)) {
          // An empty file, including one that OpenOrCreate has just made, is read as an empty
          // shard at version 0.
          if (fileStream.Length == 0) {
            shardVersions[shard] = 0;
            return new List<T>();
          }

          var header = ReadHeader(fileStream, shard);
          shardVersions[shard] = header.Version;
          // The records are copied into a list while the stream is still open, because
          // DeserializeItems reads lazily and the using block disposes the stream on return.
          return new List<T>(Serializer.DeserializeItems<T>(fileStream, PrefixStyle.Base128, 0));
        }
      }

      public void SetRecords(string shard, IEnumerable<T> records) {
        using (var fileStream = FileUtilities.Open(GetFile(shard),
                                                   FileMode.OpenOrCreate,
                                                   FileAccess.ReadWrite,
                                                   FileShare.None,
                                                   WriteLockTimeout)) {
          FileHeader header;
          if (fileStream.Length > 0) {
            header = ReadHeader(fileStream, shard);
            long existingVersion;
            // For example, this object read version 3 and another writer then saved version 4; the
            // header now reads 4, not 3, so the write is refused.
            if (shardVersions.TryGetValue(shard, out existingVersion) && header.Version != existingVersion) {
              // We didn't see the latest version during the calls to GetRecords and now we're overwriting the other
              // guys data. Throw!
              throw new InconsistentPersistenceException();
            }
            fileStream.SetLength(0);
          } else {
            header = new FileHeader { TableName = tableName, Shard = shard };
          }
          // A new file starts at version 0 and is written as 1, while an existing file at version
          // 3 is written as 4; that number is remembered for the next check.
          shardVersions[shard] = ++header.Version;
          Serializer.SerializeWithLengthPrefix(fileStream, header, PrefixStyle.Base128);
          foreach (var record in records) {
            Serializer.SerializeWithLengthPrefix(fileStream, record, PrefixStyle.Base128);
          }
          fileStream.Flush();
        }
      }

      /// <summary>
      /// Rejects the first message unless its table and shard names match this table and shard, so
      /// a file from another table or shard is not read as this one; a parse failure is reported as
      /// IOException.
      /// </summary>
      private FileHeader ReadHeader(Stream stream, String shard) {
        FileHeader header;
        try {
          header = Serializer.DeserializeWithLengthPrefix<FileHeader>(stream, PrefixStyle.Base128);
        } catch (ProtoException) {
          throw new IOException("Could not parse header");
        }
        if (header == null) {
          throw new IOException("File does not contain expected header");
        } else if (header.TableName != tableName) {
          throw new IOException("File header does not match table name");
        } else if (header.Shard != shard) {
          throw new IOException("File header does not match shard");
        }
        return header;
      }

      private FileInfo GetFile(string shard) {
        string filePath = Path.Combine(directory.FullName, shard);
        return new FileInfo(filePath);
      }
    }

    [ProtoContract]
    private class FileHeader {
      [ProtoMember(1, IsRequired = false)]
      public string TableName;

      [ProtoMember(2, IsRequired = false)]
      public string Shard;

      [ProtoMember(3, IsRequired = false)]
      public long Version;
    }
  }
}
