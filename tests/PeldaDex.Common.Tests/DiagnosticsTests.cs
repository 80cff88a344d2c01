/*
 * Tests the diagnostics output. An exception thrown on a ThreadOperations worker and rethrown to
 * the waiting thread must be logged with the worker's frames, the thread separator line and then
 * the waiting thread's frames, with no parameter lists. Log.Fail and Log.Assert must print a trace
 * that starts at their caller, and the throw-site key must be the same for one site and differ
 * between two.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using PeldaDex.Common.Diagnostics;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class DiagnosticsTests
    {
        /// <summary>
        /// NoInlining keeps each helper as a frame of its own, so its name can be looked for in the
        /// printed trace.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int ThrowOnWorker()
        {
            throw new InvalidOperationException("worker failed");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static Exception WaitForWorker(out int workerThreadId)
        {
            int worker = 0;
            // The worker stores its thread id before throwing, so the test can look for that id in
            // the separator line.
            var handle = ThreadOperations.RunMethodAsync<int>(() =>
            {
                worker = Thread.CurrentThread.ManagedThreadId;
                return ThrowOnWorker();
            });
            try
            {
                // WaitForReturn is expected to throw the worker's exception here; if it returns,
                // the plain Exception thrown next is not caught below and the test fails.
                handle.WaitForReturn();
                throw new Exception("no exception came back");
            }
            catch (InvalidOperationException ex)
            {
                workerThreadId = worker;
                return ex;
            }
        }

        [Fact]
        public void AnExceptionRethrownOnTheWaitingThreadIsLoggedWithTheFramesOfBothThreads()
        {
            int workerThreadId;
            Exception ex = WaitForWorker(out workerThreadId);

            using (var log = new CapturingListener(LogLevel.Error))
            {
                Log.Write(ex);

                string text = log.Text;
                Assert.StartsWith("System.InvalidOperationException: worker failed", text);
                // Order check: the throw site must come before the separator, and the separator
                // before the waiting method, as CrossThreadStackTrace prints its first trace
                // before its second.
                int thrown = text.IndexOf("DiagnosticsTests.ThrowOnWorker");
                int threadLine = text.IndexOf("--- End of stack trace from thread " + workerThreadId + " ---");
                int waited = text.IndexOf("DiagnosticsTests.WaitForWorker");
                Assert.True(thrown >= 0 && threadLine > thrown && waited > threadLine, text);
                // Searching from the first newline skips the message line and checks only the
                // frame lines.
                Assert.DoesNotContain("(", text.Substring(text.IndexOf('\n')));
            }
        }

        [Fact]
        public void FailWritesATraceThatStartsAtItsCaller()
        {
            using (var log = new CapturingListener(LogLevel.Error))
            {
                Log.Fail("broken {0}", 42);
                Log.Assert(false, "also broken");

                // The message is formatted with its arguments, and the next line is the test
                // method itself, so no frame of Log appears in the trace.
                Assert.Equal("Debug.Fail: broken 42", log.Lines[0]);
                Assert.StartsWith("   at PeldaDex.Common.Tests.DiagnosticsTests.FailWritesATraceThatStartsAtItsCaller", log.Lines[1]);
                // Assert with false writes under the same "Debug.Fail:" prefix as Fail.
                int assert = log.Lines.IndexOf("Debug.Fail: also broken");
                Assert.StartsWith("   at PeldaDex.Common.Tests.DiagnosticsTests.FailWritesATraceThatStartsAtItsCaller", log.Lines[assert + 1]);
            }
        }

        /// <summary>
        /// Returns the exception thrown by the action, or null if none was thrown.
        /// </summary>
        private static Exception Catch(CommonTypes.Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                return ex;
            }
            return null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowHere()
        {
            throw new ArgumentException("here");
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ThrowThere()
        {
            throw new ArgumentException("there");
        }

        [Fact]
        public void OneThrowSiteGivesOneKey()
        {
            string first = LogExceptionDecorator.GetInnerMostStackFrameExceptionHash(Catch(ThrowHere));
            string second = LogExceptionDecorator.GetInnerMostStackFrameExceptionHash(Catch(ThrowHere));
            string other = LogExceptionDecorator.GetInnerMostStackFrameExceptionHash(Catch(ThrowThere));

            // The key is four characters; repeat calls to ThrowHere give one key and ThrowThere
            // gives another.
            Assert.Equal(4, first.Length);
            Assert.Equal(first, second);
            Assert.NotEqual(first, other);
        }
    }
}
