namespace PeldaDex.Common {
    /// <summary>
    /// One-stop shop for our string managment.
    /// </summary>
    public class SR {
        /// <summary>
        /// The value is the same as the constant's name, so it can be used as a resource key.
        /// </summary>
        public const string NotificationInternalControl_ExceptionUnknown = "NotificationInternalControl_ExceptionUnknown";        
    }
}
