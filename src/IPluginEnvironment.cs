namespace PeldaDex.Common
{
    /// <summary>
    /// Represents information about the Office application running the plugin.
    /// </summary>
    public enum InvocationContext
    {
        /// <summary>
        /// Zero is Unknown, so an unset value reads as unknown.
        /// </summary>
        Unknown = 0,
        Normal = 1,
        Embedded = 2
    }

    public interface IPluginEnvironment
    {
        string OfficeApplicationName { get; }

        string OfficeApplicationVersion { get; }

        InvocationContext OfficeInvocationContext { get; }

        /// <summary>
        /// A single string, not a collection, for the recorded lifecycle events.
        /// </summary>
        string LifecycleEvents { get; }
    }
}
