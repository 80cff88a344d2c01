/*
 * Flags for which application changed; All equals Word, Excel and PowerPoint combined.
 */
using System;

namespace PeldaDex.Common
{
    [Flags]
    public enum OfficeRegistryChange
    {
        None = 0,

        Word = 1,

        Excel = 2,

        PowerPoint = 4,

        All = 7
    }
}
