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
}
