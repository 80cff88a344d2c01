using System;
using System.Diagnostics;

namespace PeldaDex.Common.Diagnostics
{
    /// <summary>
    /// Joins the trace recorded on the thread where an exception was thrown with the trace where it
    /// surfaced again. Frames run over the first trace, then the second.
    /// </summary>
    public class CrossThreadStackTrace : StackTrace
    {
        private readonly StackTrace first;
        private readonly StackTrace second;
        private readonly int firstThreadId;

        public CrossThreadStackTrace(StackTrace first, StackTrace second, int firstThreadId)
        {
            this.first = first;
            this.second = second;
            this.firstThreadId = firstThreadId;
        }

        public override int FrameCount
        {
            get { return first.FrameCount + second.FrameCount; }
        }

        public override StackFrame GetFrame(int index)
        {
            return index < first.FrameCount ? first.GetFrame(index) : second.GetFrame(index - first.FrameCount);
        }

        public override string ToString()
        {
            return ToString(first)
                + string.Format("   --- End of stack trace from thread {0} ---", firstThreadId) + Environment.NewLine
                + ToString(second);
        }

        /// <summary>
        /// Keeps the thread lines of a nested cross-thread trace; any other trace is printed
        /// concisely.
        /// </summary>
        private static string ToString(StackTrace trace)
        {
            return trace is CrossThreadStackTrace ? trace.ToString() : PrettyStackTrace.ToString(trace);
        }
    }
}
