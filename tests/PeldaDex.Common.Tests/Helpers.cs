using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Xunit;

// Log, the registry and ThreadOperations are shared by the whole process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeldaDex.Common.Tests
{
    /// <summary>
    /// Collects the lines Log writes while it is in Trace.Listeners.
    /// </summary>
    public sealed class CapturingListener : TraceListener
    {
        public readonly List<string> Lines = new List<string>();

        public CapturingListener(LogLevel level)
        {
            Log.Level = level;
            Trace.Listeners.Add(this);
        }

        public override void Write(string message)
        {
            lock (Lines) Lines.Add(message);
        }

        public override void WriteLine(string message)
        {
            Write(message);
        }

        public string Text
        {
            get { lock (Lines) return string.Join("\n", Lines); }
        }

        protected override void Dispose(bool disposing)
        {
            Trace.Listeners.Remove(this);
            Log.Level = LogLevel.None;
            base.Dispose(disposing);
        }
    }

    /// <summary>
    /// A folder of its own under the temp folder, deleted afterwards.
    /// </summary>
    public sealed class TempFolder : IDisposable
    {
        public readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "peldadex-test-" + Guid.NewGuid());

        public TempFolder()
        {
            Directory.CreateDirectory(Path);
        }

        public string File(string name)
        {
            return System.IO.Path.Combine(Path, name);
        }

        public void Dispose()
        {
            Directory.Delete(Path, true);
        }
    }
}
