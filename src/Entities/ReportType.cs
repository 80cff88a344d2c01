/*
 * The report kinds; CallStack is the only member and has value zero.
 */
namespace PeldaDex.Common.Entities
{
    public enum ReportType
    {
        CallStack
    }
}
