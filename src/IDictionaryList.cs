using System.Collections;
using System.Collections.Generic;

namespace PeldaDex.Common
{
    public interface IDictionaryList
    {
        /// <summary>
        /// Each key maps to a sequence of values instead of a single value.
        /// </summary>
        IEnumerable<KeyValuePair<object, IEnumerable>> Entries { get; }
    }

    /// <summary>
    /// What a DictionaryList adds to a dictionary of lists: adding one value under a key, and
    /// reading a key's values without adding the key.
    /// </summary>
    public interface IDictionaryList<K, V>
    {
        void Add(K key, V value);

        IEnumerable<V> GetValueOrEmpty(K key);
    }
}
