/*
 * Logging verbosity levels ordered by number; True and Info share value five.
 */
namespace PeldaDex.Common
{
    public enum LogLevel
    {
        /// <summary>Logging is disabled.</summary>
        None = 0,

        Error = 1,

        True = 5,
        Info = 5,

        Debug = 8,

        Trace = 10
    }
}
