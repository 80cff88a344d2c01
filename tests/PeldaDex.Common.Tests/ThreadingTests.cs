/*
 * Tests ThreadOperations and its timers. It covers running work on background threads and waiting
 * for its value or exception, completion callbacks, marshalling back to a captured UI thread and
 * delayed actions. It also covers stopping every registered thread and the AsyncTimer and
 * BackOffAsyncTimer intervals. Several checks need the Windows Forms message loop, so PumpUntil
 * processes messages on the test thread while it waits.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace PeldaDex.Common.Tests
{
    public class ThreadingTests
    {
        /// <summary>
        /// Polls the condition for up to ten seconds, pumping messages and sleeping 5 ms between
        /// checks, then asserts it so that a timeout fails the test.
        /// </summary>
        private static void PumpUntil(Func<bool> done)
        {
            DateTime end = DateTime.Now.AddSeconds(10);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(5);
            }
            Assert.True(done());
        }

        [Fact]
        public void WaitForReturnGivesTheValueTheExceptionOrATimeout()
        {
            Assert.Equal(42, ThreadOperations.RunMethodAsync(() => 42).WaitForReturn());
            Assert.Throws<FormatException>(() => ThreadOperations.RunMethodAsync<int>(() => { throw new FormatException(); }).WaitForReturn());

            var slow = ThreadOperations.RunMethodAsync(() => { Thread.Sleep(2000); return 1; });
            Assert.Throws<TimeoutException>(() => slow.WaitForReturn(100));
            // waiter blocks on slow; stopping slow after 100 ms makes waiter's WaitForReturn throw
            // ThreadAbortException instead of returning a value.
            var waiter = ThreadOperations.RunMethodAsync(() => slow.WaitForReturn());
            Thread.Sleep(100);
            slow.Stop();
            Assert.IsType<ThreadAbortException>(Record.Exception(() => waiter.WaitForReturn(5000)));
        }

        [Fact]
        public void FinishedWorkLeavesTheRegisteredList()
        {
            // Reads the private static threads list by reflection and locks the list while
            // counting, to see finished work removed from it.
            var registered = (List<IStoppable>)typeof(ThreadOperations).GetField("threads", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Func<int> count = () => { lock (registered) return registered.Count; };
            int before = count();

            for (int i = 0; i < 200; i++)
            {
                ThreadOperations.RunMethodAsync(() => i).WaitForReturn();
            }

            // The count may drop back only after WaitForReturn has returned, so the test waits
            // with PumpUntil instead of checking at once.
            PumpUntil(() => count() == before);
        }

        [Fact]
        public void RunMethodAsyncCallsTheCompletionOrTheExceptionCallback()
        {
            var done = new ManualResetEvent(false);
            int result = 0;
            Exception error = null;

            // The second argument is the error callback and the third the completion callback; in
            // this call only the completion sets done.
            ThreadOperations.RunMethodAsync(() => 7, e => error = e, value => { result = value; done.Set(); });
            Assert.True(done.WaitOne(5000));
            done.Reset();
            ThreadOperations.RunMethodAsync(() => { throw new FormatException(); }, e => { error = e; done.Set(); });
            Assert.True(done.WaitOne(5000));

            Assert.Equal(7, result);
            Assert.IsType<FormatException>(error);
        }

        [Fact]
        public void UiThreadWorkRunsOnItsOwnThread()
        {
            int uiThread = Thread.CurrentThread.ManagedThreadId;
            // Marks the test thread as the UI thread; the finally block forgets it so later tests
            // do not see it.
            ThreadOperations.CaptureUiThreadAsCurrent();
            try
            {
                Assert.Equal(uiThread + 1, ThreadOperations.RunMethodAsyncAndBlock(() =>
                {
                    Assert.NotEqual(uiThread, Thread.CurrentThread.ManagedThreadId);
                    return uiThread + 1;
                }));

                using (var control = new Control())
                {
                    control.CreateControl();
                    // The control is created on the test thread, so InvokeIfRequired has to run
                    // the lambda there. PumpUntil keeps that thread processing messages so the
                    // call can complete, and the returned id then equals uiThread.
                    var handle = ThreadOperations.RunMethodAsync(() => ThreadOperations.InvokeIfRequired(control, () => Thread.CurrentThread.ManagedThreadId));
                    PumpUntil(() => handle.IsStopped);
                    Assert.Equal(uiThread, handle.WaitForReturn());
                }
            }
            finally
            {
                ThreadOperations.ForgetCurrentUiThread();
            }
        }

        [Fact]
        public void DelayInvokeRunsTheActionLater()
        {
            var done = new ManualResetEvent(false);
            ThreadOperations.DelayInvoke(() => done.Set(), 50);

            // A zero wait right after the call shows that the 50 ms delay has not yet run the
            // action.
            Assert.False(done.WaitOne(0));
            Assert.True(done.WaitOne(5000));
        }

        [Fact]
        public void StopAllRegisteredThreadsStopsTimersNowAndLater()
        {
            var timer = new AsyncTimer(1000, () => { }, null);
            try
            {
                // Stops the existing timer; until ResetRunningState is called, any timer created
                // afterwards is stopped from the start.
                ThreadOperations.StopAllRegisteredThreads();

                Assert.True(timer.IsStopped);
                Assert.True(new AsyncTimer(1000, () => { }, null).IsStopped);
            }
            finally
            {
                ThreadOperations.ResetRunningState();
            }
            var running = new AsyncTimer(1000, () => { }, null);
            Assert.False(running.IsStopped);
            running.Stop();
        }

        [Fact]
        public void AsyncTimerRunsRepeatedlyUntilStopped()
        {
            int runs = 0;
            Exception error = null;
            var timer = new AsyncTimer(10, () =>
            {
                // The second run throws; the timer hands the exception to its error callback and
                // keeps running, so runs still reaches 4.
                if (Interlocked.Increment(ref runs) == 2) throw new FormatException();
            }, e => error = e);

            PumpUntil(() => runs >= 4);
            timer.Stop();
            int stoppedAt = runs;
            // A 100 ms pause, ten intervals long, with runs unchanged shows that Stop ends further
            // runs.
            Thread.Sleep(100);

            Assert.IsType<FormatException>(error);
            Assert.True(timer.IsStopped);
            Assert.Equal(stoppedAt, runs);
        }

        [Fact]
        public void BackOffTimerGrowsItsIntervalUpToTheMaximum()
        {
            // With Timeout.Infinite as the first argument, the test moves the interval by hand:
            // 1000, 2000, 4000, 8000, then held at the 8000 maximum.
            var timer = new BackOffAsyncTimer(Timeout.Infinite, 1000, 2, 8000, 0, () => { }, null);
            try
            {
                Assert.Equal(1000, timer.Interval);
                timer.ChangeTimerInterval();
                Assert.Equal(2000, timer.Interval);
                timer.ChangeTimerInterval();
                timer.ChangeTimerInterval();
                timer.ChangeTimerInterval();
                Assert.Equal(8000, timer.Interval);
            }
            finally
            {
                timer.Stop();
            }

            // Timers that start at once have their multiplier from their first run.
            var started = new List<BackOffAsyncTimer>();
            try
            {
                for (int i = 0; i < 50; i++)
                {
                    started.Add(new BackOffAsyncTimer(60000, 2, 480000, 0, () => { }, null));
                    // The 10 ms pause staggers the fifty starts; each timer still ends at 120000,
                    // twice its 60000 start.
                    Thread.Sleep(10);
                }
                PumpUntil(() => started.TrueForAll(t => t.Interval != 60000));
                Assert.All(started, t => Assert.Equal(120000, t.Interval));
            }
            finally
            {
                // Stopping every timer in finally keeps them from running into later tests, even
                // when the wait fails.
                started.ForEach(t => t.Stop());
            }
        }
    }
}
