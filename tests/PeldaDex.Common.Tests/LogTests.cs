/*
 * Tests Log: messages below the level are dropped, Indent adds a tab, collections print in a fixed
 * form, a file listener stamps each line with time and thread id, and the log window shows written
 * lines until it is cleared. Each test sets Log.Level back to None afterwards because Log is
 * shared by the whole process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class LogTests
    {
        [Fact]
        public void LevelsIndentationAndDisplayOfValues()
        {
            using (var log = new CapturingListener(LogLevel.Info))
            {
                // Debug is below Info, so this line is dropped.
                Log.Write(LogLevel.Debug, "hidden");
                Log.Write(LogLevel.Info, "shown {0}", 1);
                Log.Indent();
                // Indent puts a tab before the line, and a list prints as its items joined by ",
                // ".
                Log.Write(LogLevel.Error, new List<int> { 1, 2 });
                Log.Unindent();
                Log.Write(LogLevel.Info, new Dictionary<string, int> { { "a", 1 } });
                var lists = new DictionaryList<string, int>();
                lists.Add("k", 1);
                // A DictionaryList collects both values under one key and prints them as "[1, 2]".
                lists.Add("k", 2);
                Log.Write(LogLevel.Info, "{0}", lists);
                // A format string with more placeholders than arguments is written as it stands,
                // without an exception.
                Log.Write(LogLevel.Info, "{0} {1}", "only one");

                Assert.Equal(new[] { "shown 1", "\t1, 2", "( a => 1 )", "( k => [1, 2] )", "{0} {1}" }, log.Lines);
            }
        }

        [Fact]
        public void AFileListenerStampsEachLine()
        {
            using (var folder = new TempFolder())
            {
                Log.Level = LogLevel.Info;
                Log.AddTraceListener(folder.File("log.txt"));
                // AddTraceListener appends its listener, so the last one in the list is the file
                // listener, removed and closed before the file is read.
                TraceListener listener = Trace.Listeners[Trace.Listeners.Count - 1];
                try
                {
                    Log.Write(LogLevel.Info, "to the file");
                }
                finally
                {
                    Trace.Listeners.Remove(listener);
                    listener.Close();
                    Log.Level = LogLevel.None;
                }

                string line = File.ReadAllLines(folder.File("log.txt")).Single();
                // The stamp is everything before " [" and must parse as local time within the last
                // minute; the thread id in brackets and the message follow it.
                string stamp = line.Substring(0, line.IndexOf(" ["));
                Assert.InRange(DateTime.Parse(stamp), DateTime.Now.AddMinutes(-1), DateTime.Now.AddSeconds(1));
                Assert.EndsWith(" [" + Thread.CurrentThread.ManagedThreadId + "]: to the file", line);
            }
        }

        [Fact]
        public void TheLogWindowShowsWrittenLinesUntilCleared()
        {
            Log.Level = LogLevel.Info;
            Log.ShowLoggingWindow = true;
            try
            {
                Log.Write(LogLevel.Info, "first line");
                Log.Write(LogLevel.Info, "second line");

                LogWindow window = null;
                DateTime end = DateTime.Now.AddSeconds(10);
                // The window need not be visible by the time Write returns, so the loop pumps this
                // thread's messages and polls OpenForms for up to ten seconds.
                while ((window == null || !window.Visible) && DateTime.Now < end)
                {
                    Application.DoEvents();
                    Thread.Sleep(10);
                    window = Application.OpenForms.OfType<LogWindow>().FirstOrDefault();
                }

                Assert.True(window != null && window.Visible);
                // Controls are found by name, so the window's controls must keep the names
                // "textBox" and "clearButton".
                Control textBox = window.Controls["textBox"];
                Assert.Contains("]: first line", textBox.Text);
                Assert.Contains("]: second line", textBox.Text);

                ((Button)window.Controls["clearButton"]).PerformClick();
                Assert.Equal("", textBox.Text);
                window.Hide();
            }
            finally
            {
                // Turning both settings off keeps the window and the level from affecting other
                // tests.
                Log.ShowLoggingWindow = false;
                Log.Level = LogLevel.None;
            }
        }
    }
}
