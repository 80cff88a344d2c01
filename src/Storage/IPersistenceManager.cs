using System.Collections.Generic;

namespace PeldaDex.Common.Storage
{
    /// <summary>
    /// An interface representing a persistence manager used to access
    /// a backing data store.
    /// <remarks>If the backing data store is unable to initialize itself,
    /// it will throw an exception - the caller is expected to catch this and
    /// do the appropriate handling.</remarks> 
    /// </summary>
    public interface IPersistenceManager
    {
        /// <summary>
        /// Gets a <see cref="IPersistentTable&lt;T&gt;"/> for a particular
        /// table.
        /// </summary>
        /// <typeparam name="T">Type of record</typeparam>
        /// <param name="table">Name of the table.</param>
        /// <returns>The requested table.</returns>
        IPersistentTable<T> GetTable<T>(string table);
    }

    /// <summary>
    /// An interface for a table that is able to return a list of records
    /// based on its name.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public interface IPersistentTable<T>
    {
        /// <summary>
        /// Gets a list of records by a partition/shard key.
        /// </summary>
        /// <param name="shard">The Partition or Shard key.</param>
        /// <returns>A list of records.</returns>
        IEnumerable<T> GetRecords(string shard);

        /// <summary>
        /// Sets a list of records in the table.
        /// </summary>
        /// <param name="shard">The partition/shard key for the list</param>
        /// <param name="records">A a list of records</param>
        void SetRecords(string shard, IEnumerable<T> records);
    }
}
