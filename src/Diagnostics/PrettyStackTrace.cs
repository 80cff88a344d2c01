using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;

namespace PeldaDex.Common.Diagnostics
{
    /// <summary>
    /// A stack trace printed concisely: one line a frame, with the declaring type and method and,
    /// where file info is there, the file's name and line, but no parameter lists.
    /// </summary>
    public class PrettyStackTrace : StackTrace
    {
        public PrettyStackTrace(Exception x, bool needFileInfo)
            : base(x, needFileInfo)
        {
        }

        /// <summary>
        /// This constructor is frame 0 of the trace it takes, so it skips itself as well: the trace
        /// starts at the caller of the code that asked for it.
        /// </summary>
        public PrettyStackTrace(int skipFrames, bool needFileInfo)
            : base(skipFrames + 1, needFileInfo)
        {
        }

        public override string ToString()
        {
            return ToString(this);
        }

        internal static string ToString(StackTrace trace)
        {
            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < trace.FrameCount; i++)
            {
                StackFrame frame = trace.GetFrame(i);
                MethodBase method = frame.GetMethod();
                if (method == null)
                    continue;

                sb.AppendFormat("   at {0}.{1}", method.DeclaringType, method.Name);
                string file = frame.GetFileName();
                if (!string.IsNullOrEmpty(file))
                    sb.AppendFormat(" in {0}:{1}", Path.GetFileName(file), frame.GetFileLineNumber());
                sb.AppendLine();
            }
            return sb.ToString();
        }
    }
}
