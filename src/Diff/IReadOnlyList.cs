/*
 * A minimal read-only list: an enumerable with a count and an indexer.
 */
using System.Collections.Generic;

namespace PeldaDex.Common.Diff
{
    public interface IReadOnlyList<T> : IEnumerable<T>
    {
        int Count { get; }
        T this[int index] { get; }
    }
}
