namespace PeldaDex.Common {
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.Diagnostics;
  using System.Text;

  using PeldaDex.Common.Diagnostics;

  /// <summary>
  /// An encapsulation for to System.Diagnostics.Trace.
  /// Some differences:
  /// -- lighter weight than a static class, which can have problems during setup and teardown.
  /// -- adds file name and time stamp.
  /// -- offers several levels for subtracting log data.
  /// -- can create special listeners such as a diagnostic window.
  /// -- objects can support their own custom ToString functions.
  /// </summary>
  public class Log {
    public class PrintToStringAttribute : System.Attribute {
    }

    /// <summary>
    /// Indentation is static and shared by all threads, so Indent and Unindent calls on one thread
    /// affect lines written from every thread.
    /// </summary>
    private static int tabCount = 0;
    private static string tabString = "";
    public static LogLevel Level;
    public static bool ShowLoggingWindow = false;
    public static bool Logging {
      get {
        return Level > LogLevel.None;
      }
    }
    private static LogWindow window;
    private static readonly object windowLock = new object();

    /// <summary>
    /// Trace to stdout
    /// </summary>
    public static void AddDefaultTraceListener() {
      AddTraceListener(null);
    }

    /// <summary>
    /// Trace to a log file instead of stdout, with autoflush and indentation enabled. 
    /// </summary>
    /// <param name="logFile">The Trace output file name, or null for an optional default.</param>
    public static void AddTraceListener(string logFile) {
      // AutoFlush is set so each line reaches the file as it is written, and nothing is lost if
      // the process ends abruptly.
      Trace.AutoFlush = true;
      Trace.IndentSize = 4;

      if (string.IsNullOrEmpty(logFile)) {
        // The default name contains the UTC time and the process id, so two runs do not write to
        // the same file.
        logFile = Utilities.GetTemporaryFilename(
            String.Format("bririza.{0}.{1}.log",
                          DateTime.UtcNow.ToString("yyyy-MM-ddTHH.mm.ssZ"), // Be legible around filesystems.
                          Process.GetCurrentProcess().Id));
      }

      TextWriterTraceListener fileTraceListener = new TimestampTextWriterTraceListener(logFile);

      Trace.Listeners.Add(fileTraceListener);
    }

    /// <summary>Increase indentation level.</summary>
    public static void Indent() {
      tabCount++;
      SetTabString();
    }

    /// <summary>Decrease indentation level.</summary>
    public static void Unindent() {
      // The count is clamped at 0, so an extra Unindent cannot make the indentation negative.
      tabCount = Math.Max(0, tabCount - 1);
      SetTabString();
    }

    /// <summary>Write an object at a trace level</summary>
    /// <param name="obj">the object</param>
    public static void Write(LogLevel level, object obj) {
      if (Level >= level && obj != null) {
        WriteString(ToString(ToDisplay(obj)));
      }
    }

    /// <summary>
    /// Uses TRACE level
    /// Writes a formatted string to the log.
    /// String.Format format and args are applied to this string.
    /// </summary>
    /// <param name="format">the format for String.Format</param>
    /// <param name="args">the arguments for String.Format</param>
    public static void Write(string format, params object[] args) {
      Write(LogLevel.Trace, format, args);
    }

    /// <summary>
    /// Writes a formatted string to the log.
    /// String.Format format and args are applied to this string.
    /// </summary>
    /// <param name="level">the trace level for this statement</param>
    /// <param name="format">the format for String.Format</param>
    /// <param name="args">the arguments for String.Format</param>
    public static void Write(LogLevel level, string format, params object[] args) {
      if (Level >= level) {
        WriteString(ToDisplay(format, args));
      }
    }

    /// <summary>
    /// Write trace level message and exception at the error level.
    /// </summary>
    /// <param name="description">the message for the exception</param>
    /// <param name="ex">the associated exception</param>
    public static void Write(string description, Exception ex) {
      Write(LogLevel.Error, description, ex);
    }

    /// <summary>
    /// Write trace level message and exception at the error level.
    /// </summary>
    /// <param name="level">the Trace level to log at</param>
    /// <param name="description">the message for the exception</param>
    /// <param name="ex">the associated exception</param>
    public static void Write(LogLevel level, string description, Exception ex) {
      // The empty argument array is passed so that String.Format still runs on the description. A
      // description containing braces that fails to format is written as it stands.
      Write(level, description, new object[] { });
      Write(level, ex);
    }

    /// <summary>
    /// Write trace level exception at the error level.
    /// </summary>
    /// <param name="ex">the exception object</param>
    public static void Write(Exception ex) {
      Write(LogLevel.Error, ex);
    }

    /// <summary>
    /// Write trace level exception at the given level.
    /// </summary>
    /// <param name="level">the Trace level to log at</param>
    /// <param name="ex">the exception object</param>
    public static void Write(LogLevel level, Exception ex) {
      if (Level >= level && ex != null) {
        WriteString(LogExceptionDecorator.ToString(ex));
      }
    }

    /// <summary>
    /// A functional implementation of a Log call in which the ToString function is
    /// only called if the level is correct.
    /// </summary>
    /// <param name="level"></param>
    /// <param name="action"></param>
    public static void Write(LogLevel level, CommonTypes.Func<object> action) {
      if (Level >= level) {
        // The callback runs only after the level check passes, so disabled levels cost nothing to
        // build.
        WriteString(ToString(ToDisplay(action.Invoke())));
      }
    }

    #region Assert

    /// <summary>
    /// Assert that a condition (typically asserting an assumption) holds. Throw a Debug.Fail if false.
    /// </summary>
    public static void Assert(bool condition) {
      Log.Assert(condition, 1, string.Empty, new object[] { });
    }

    /// <summary>
    /// Assert that a condition (typically asserting an assumption) holds. Throw a Debug.Fail if false.
    /// </summary>
    public static void Assert(bool condition, string format, params object[] args) {
      Log.Assert(condition, 1, format, args);
    }

    /// <summary>
    /// Assert that a condition (typically asserting an assumption) holds. Throw a Debug.Fail if false.
    /// skipStackFrames tells how many internal stack frames (besides this internal one) you don't care to have in
    /// your stack trace.
    /// </summary>
    public static void Assert(bool condition, int skipStackFrames, string format, params object[] args) {
      if (!condition) {
        // Adds one frame so that Fail also skips this Assert frame in the printed trace.
        Fail(skipStackFrames + 1, format, args);
      }
    }

    /// <summary>
    /// Cause a Debug.Fail.
    /// </summary>
    public static void Fail(string format, params object[] args) {
      Log.Fail(1, format, args);
    }

    /// <summary>
    /// Cause a Debug.Fail.
    /// skipStackFrames tells how many internal stack frames (besides this internal one) you don't care to have in
    /// your stack trace.
    /// </summary>
    public static void Fail(int skipStackFrames, string format, params object[] args) {
      if (Level >= LogLevel.Error) {
        string failure = ToDisplay(format, args);
        Write(LogLevel.Error, string.Format("Debug.Fail: {0}", failure), new object[] { });
        // Skips Fail's own frame plus every frame the caller asked to skip.
        Write(LogLevel.Error, new PrettyStackTrace(1 + skipStackFrames, true));
      }
    }

    #endregion

    #region System.Diagnostics.Trace or Debug wrappers

    /// <summary>
    /// Each line is indented and written separately. Empty lines are dropped, so blank lines and
    /// trailing newlines never appear in the output. Any failure while writing is ignored.
    /// </summary>
    private static void WriteString(string str) {
      try {
        // Remove trailing newlines
        string[] lines = str.Split(new char[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries);
        // Write each line with tabCount tabs in front of it
        foreach (string line in lines) {
          string indentedLine = string.Format("{0}{1}", tabString, line);
          // write once to system trace logging -- usually output
          Trace.WriteLine(indentedLine);

          if (ShowLoggingWindow) {
            GetLogWindow().WriteLine(indentedLine);
          }
        }
      } catch {
      }
    }

    #endregion

    #region Helper functions

    private static object ToDisplay(object obj) {
      if (obj == null) {
        return null;
      }

      Type t = obj.GetType();
      // Types marked with PrintToStringAttribute skip the collection expansion below and are
      // printed with their own ToString.
      if (t.GetCustomAttributes(typeof(PrintToStringAttribute), false).Length > 0) {
        return obj;
      }

      // Obvously a string counts as an IEnumerable, and so does something Dictionary
      // implements. Check for them first.  
      if (obj is string) {
        return obj;
      } else if (obj is IDictionary) {
        StringBuilder sb = new StringBuilder();
        IDictionary dict = obj as IDictionary;
        foreach (object key in dict.Keys) {
          sb.Append(string.Format("( {0} => {1} )", ToDisplay(key), ToDisplay(dict[key])));
        }
        return sb.ToString();
      } else if (obj is IDictionaryList) {
        StringBuilder sb = new StringBuilder();
        IDictionaryList dict = obj as IDictionaryList;
        foreach (KeyValuePair<object, IEnumerable> kvp in dict.Entries) {
          sb.Append(string.Format("( {0} => [{1}] )", ToDisplay(kvp.Key), ToDisplay(kvp.Value)));
        }
        return sb.ToString();
      } else if (obj is IEnumerable) {
        StringBuilder sb = new StringBuilder();
        IEnumerable list = obj as IEnumerable;
        bool first = true;
        foreach (object item in list) {
          // first enumeration ignore first comma (or blank)
          if (!first) {
            sb.Append(", ");
          }
          sb.Append(ToDisplay(item));
          first = false;
        }
        return sb.ToString();
      }

      return obj;
    }

    // Same but for string formats
    private static string ToDisplay(string format, params object[] args) {
      try {
        for (int i = 0; i < args.Length; i++) {
          // This replaces entries in the caller's args array with their display forms.
          args[i] = ToDisplay(args[i]);
        }
        return string.Format(format, args);
      } catch {
        // If formatting fails, for example because a placeholder is out of range, the raw format
        // string is logged instead of throwing.
        return format;
      }
    }

    private static string ToString(object obj) {
      if (object.ReferenceEquals(obj, null)) {
        return string.Empty;
      }
      return obj.ToString();
    }

    private static void SetTabString() {
      StringBuilder sb = new StringBuilder();
      for (int i = 0; i < tabCount; i++) {
        sb.Append("\t");
      }
      tabString = sb.ToString();
    }

    #endregion

    #region LogWindow

    private static LogWindow GetLogWindow() {
      lock (windowLock) {
        if (window == null) {
          window = new LogWindow();
        }
        return window;
      }
    }

    #endregion
  }

  /// <summary>
  /// A Trace listener that writes timestamps on each output. 
  /// </summary>
  class TimestampTextWriterTraceListener : TextWriterTraceListener {
    public TimestampTextWriterTraceListener(string fileName)
      : base(fileName) {
    }

    public override void WriteLine(string message) {
      base.WriteLine(string.Format("{0} [{1}]: {2}",
                                   DateTime.Now,
                                   System.Threading.Thread.CurrentThread.ManagedThreadId,
                                   message));
    }
  }
}
