/*
 * Diff record kinds: Raw has value zero, Pointer has value one.
 */
namespace PeldaDex.Common.Diff
{
    public enum BmDiffRecordType
    {
        Raw = 0,
        Pointer = 1
    }
}
