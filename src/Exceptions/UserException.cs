using System;

namespace PeldaDex.Common.Exceptions
{
    /// <summary>
    /// Represents an exception which causes a notification to be shown in the notification bar
    /// </summary>
    public abstract class UserException : Exception
    {
        /// <summary>
        /// This array is shared by every call to LocalArgs on the instance. Callers must not write
        /// into it.
        /// </summary>
        protected readonly object[] EmptyArgs = new object[0];

        protected UserException() { }

        protected UserException(string message)
            : base(message)
        { }

        protected UserException(string message, Exception innerException)
            : base(message, innerException)
        { }

        public virtual string LocalResource
        {
            // Resource key for a generic message. Subclasses override it to give a specific
            // message, with LocalArgs as the format arguments.
            get { return SR.NotificationInternalControl_ExceptionUnknown; }
        }

        public virtual object[] LocalArgs
        {
            get { return EmptyArgs; }
        }
    }
}
