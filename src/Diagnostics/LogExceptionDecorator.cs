/*
 * Records, in an exception's Data dictionary, the thread id and stack trace at each point where
 * Attach is called, then rebuilds a combined trace for logging. Each Attach stores any entry
 * already under the key as the previous decorator, so repeated calls form a chain. GetDecorator
 * turns the stored entry back into a decorator, and its StackTrace property walks the chain,
 * joining each recorded trace with the one before it through CrossThreadStackTrace. An exception
 * never passed to Attach yields just its own PrettyStackTrace.
 */
using System;
using System.Text;

using System.Diagnostics;
using System.Threading;

namespace PeldaDex.Common.Diagnostics
{
    public class LogExceptionDecorator
    {
        const string DataKey = "DVLogData";

        internal DecoratedExceptionData Data { get; private set; }
        /// <summary>
        /// Cache for the StackTrace property, filled on first read. It lasts only for this
        /// instance, because GetDecorator builds a new decorator on every call.
        /// </summary>
        private StackTrace stackTrace;

        private LogExceptionDecorator(DecoratedExceptionData data) : base()
        {
            this.Data = data;
        }

        public static void Attach(Exception x)
        {
            // GetDecorator runs before the assignment, so it captures the earlier entry that this
            // line then overwrites.
            x.Data[DataKey] = new DecoratedExceptionData
            {
                ThreadId = Thread.CurrentThread.ManagedThreadId,
                StackTrace = new StackTrace(x, true),
                PreviousDecorator = GetDecorator(x),
            };
        }

        private static LogExceptionDecorator GetDecorator(Exception x)
        {
            if (x.Data.Contains(DataKey))
            {
                DecoratedExceptionData data = x.Data[DataKey] as DecoratedExceptionData;
                // A value under the key that is not DecoratedExceptionData is treated the same as
                // no entry.
                if (data != null)
                    return new LogExceptionDecorator(data);
            }
            return null;
        }

        /// <summary>
        /// Create an exception string similar to the original Exception.ToString method,
        /// but with a PrettyStackTrace for a more concise representation.
        /// </summary>
        public static string ToString(System.Exception x)
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0}: {1}", x.GetType(), x.Message);
            if (x is System.Runtime.InteropServices.COMException)
                sb.AppendFormat("Error Code: {0}", ((System.Runtime.InteropServices.COMException)x).ErrorCode);

            if (x.InnerException != null)
            {
                // Inner exceptions are rendered recursively, so each level's message and trace
                // appear nested after " --> ".
                sb.AppendFormat(" --> {0}", ToString(x.InnerException));
                sb.AppendLine("   --- End of inner exception stack trace ---");
            }
            else
                sb.AppendLine();

            sb.Append(GetStackTrace(x));

            return sb.ToString();
        }

        public static StackTrace GetStackTrace(Exception x)
        {
            StackTrace currentStackTrace = new PrettyStackTrace(x, true);

            LogExceptionDecorator decorator = GetDecorator(x);
            if (decorator != null)
                return new CrossThreadStackTrace(decorator.StackTrace, currentStackTrace, decorator.Data.ThreadId);

            return currentStackTrace;
        }

        public static string GetInnerMostStackFrameExceptionHash(Exception ex)
        {
            StackTrace stackTrace = LogExceptionDecorator.GetStackTrace(ex);

            var exceptionType = ex.GetType();

            // With an empty trace, both frames are passed to GetHash as null.
            StackFrame firstFrame = stackTrace.FrameCount > 0 ? stackTrace.GetFrame(0) : null;
            StackFrame lastFrame = stackTrace.FrameCount > 0 ? stackTrace.GetFrame(stackTrace.FrameCount - 1) : null;

            string hash = Utilities.ConvertByteArrayToString(Utilities.GetHash(exceptionType, firstFrame,  lastFrame));

            // if there's less than 4 characters in the hash take them all
            if (hash.Length <= 4)
            {
                return hash;
            }

            // else take the first 4 characters in the hash
            return hash.Substring(0, 4);
        }


        public StackTrace StackTrace
        {
            get
            {
                if (this.stackTrace == null)
                {
                    // The previous decorator's own property resolves its chain first, so the
                    // traces are combined pairwise from the oldest Attach forward.
                    if (this.Data.PreviousDecorator != null)
                        this.stackTrace = new CrossThreadStackTrace(this.Data.PreviousDecorator.StackTrace, this.Data.StackTrace, this.Data.PreviousDecorator.Data.ThreadId);
                    else this.stackTrace = this.Data.StackTrace;
                }
                return this.stackTrace;
            }
        }


        [Serializable]
        internal class DecoratedExceptionData
        {
            public LogExceptionDecorator PreviousDecorator { get; internal set; }
            public int ThreadId { get; internal set; }
            public StackTrace StackTrace { get; internal set; }
        }
    }
}
