using PeldaDex.Common.Diagnostics;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows.Forms;

namespace PeldaDex.Common
{
    /// <summary>
    /// Provides some i-wish-it-was-part-of-the-BCL parallel/async command execution.
    /// </summary>
    public class ThreadOperations
    {
        /// <summary>
        /// Work registered here is stopped by StopAllRegisteredThreads. All access to this list and
        /// to state happens under a lock on the list.
        /// </summary>
        private static List<IStoppable> threads = new List<IStoppable>();
        private static ThreadState state = ThreadState.Running;
        private static int uiThreadId = -1;

        /// <summary>
        /// This is a handle to an asynchronous execution.  It allows clients to
        /// wait for return values from the executed operation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        public class AsyncMethodHandle<T> : IStoppable
        {
            private DateTime startTime;
            private bool isComplete;
            private T returnValue;
            private Exception thrownException;
            private readonly Thread thread;
            private object monitor = new object();

            public AsyncMethodHandle(CommonTypes.Func<T> doWorkDelegate)
            {
                // The thread is started before the handle is registered. A quick worker can
                // therefore call Unregister first, so a handle that is already complete is
                // unregistered again after Register.
                this.thread = new Thread(
                    delegate()
                    {
                        ExceptionUtilities.Eat(delegate
                        {
                            try
                            {
                                this.returnValue = doWorkDelegate();
                            }
                            catch (Exception ex)
                            {
                                // Attached here, on the throwing thread, before the exception is
                                // handed to the waiting one.
                                LogExceptionDecorator.Attach(ex);
                                this.thrownException = ex;
                            }
                            finally
                            {
                                // isComplete is set only after the result or exception has been
                                // stored, so a waiter that wakes up reads final values. Being in a
                                // finally block, it is set on Abort too.
                                lock (this.monitor)
                                {
                                    this.isComplete = true;
                                    Monitor.PulseAll(this.monitor);
                                }
                            }

                            ThreadOperations.Unregister(this);
                        });
                    });
                this.thread.Start();
                ThreadOperations.Register(this);
                if (this.isComplete)
                {
                    ThreadOperations.Unregister(this);
                }
                // startTime is set after the thread starts, so the timeout in WaitForReturn is
                // measured from about the start of the work, not from the call to WaitForReturn.
                this.startTime = DateTime.Now;
            }

            public bool IsStopped
            {
                get
                {
                    return this.isComplete || (this.thread != null && !this.thread.IsAlive);
                }
            }

            public void Stop()
            {
                try
                {
                    try
                    {
                        if (!this.isComplete && this.thread.IsAlive)
                        {
                            this.thread.Abort();
                        }
                    }
                    catch
                    {
                    }
                }
                finally
                {
                    ThreadOperations.Unregister(this);
                }
            }

            public T WaitForReturn()
            {
                return this.WaitForReturn(-1);
            }

            /// <summary>
            /// Blocks execution until the operation completes.  If there was an
            /// exception in the thread, its will be thrown.
            /// </summary>
            /// <param name="timeoutMillis">Affects how long this will wait for the thread
            /// to signal that it has completed its work. If set to 0, this will not
            /// wait at all, and return null regardless of whether the thread completed its
            /// work.  If set to -1, this will block until the thread completes.  Any other
            /// value will be used as a timeout.</param>
            public T WaitForReturn(int timeoutMillis)
            {
                // The deadline is counted from startTime. For example, with a timeout of 500 ms
                // called 300 ms after start, the wait lasts about 200 ms more. A value of 0 throws
                // TimeoutException unless the work is already complete.
                DateTime? timeoutExpiration =
                    timeoutMillis < 0
                        ? (DateTime?)null
                        : this.startTime + new TimeSpan(0, 0, 0, 0, timeoutMillis);

                lock (this.monitor)
                {
                    while (!this.isComplete)
                    {
                        if (timeoutExpiration != null
                            && DateTime.Now > timeoutExpiration)
                        {
                            throw new TimeoutException();
                        }

                        if (timeoutExpiration != null)
                        {
                            // The remaining time is recalculated on each pass, so a spurious
                            // wake-up does not extend the deadline.
                            Monitor.Wait(this.monitor, new TimeSpan(Math.Max(0, (timeoutExpiration.Value - DateTime.Now).Ticks)));
                        }
                        else
                        {
                            Monitor.Wait(this.monitor);
                        }
                    }
                }

                // if the thread raised an exception, re-raise it on this thread.
                if (this.thrownException != null)
                {
                    // Throwing the stored exception again resets its stack trace. The decorator
                    // attached on the worker thread keeps the trace from there.
                    throw this.thrownException;
                }

                return this.returnValue;
            }
        }

        /// <summary>
        /// Executes an operation on another thread with no time limitation.
        /// </summary>
        /// <param name="doWorkDelegate"></param>
        public static void RunMethodAsync(CommonTypes.Action doWorkDelegate)
        {
            ThreadOperations.RunMethodAsync(doWorkDelegate, null, null, null);
        }

        /// <summary>
        /// Executes an operation in another thread with no limitation on execution
        /// time.  When the work delegate has completed, the exception delegate will
        /// be run within a try/catch block.  Any exceptions that occur during the
        /// doWorkExceptionDelegate will be logged.
        /// </summary>
        /// <param name="doWorkDelegate"></param>
        /// <param name="doWorkExceptionDelegate"></param>
        public static void RunMethodAsync(CommonTypes.Action doWorkDelegate,
            Action<Exception> doWorkExceptionDelegate)
        {
            ThreadOperations.RunMethodAsync(doWorkDelegate, doWorkExceptionDelegate, null, null);
        }

        /// <summary>
        /// Executes an operation in another thread with no limitation on execution
        /// time.  When the work delegate has completed, the exception delegate will
        /// be run within a try/catch block.  Any exceptions that occur during the
        /// doWorkExceptionDelegate will be logged.
        /// </summary>
        /// <param name="doWorkDelegate"></param>
        /// <param name="doWorkExceptionDelegate"></param>
        /// <param name="invokeControl"></param>
        /// <param name="runWorkerCompletedDelegate"></param>
        public static void RunMethodAsync(CommonTypes.Action doWorkDelegate,
            Action<Exception> doWorkExceptionDelegate,
            CommonTypes.Action runWorkerCompletedDelegate, Control invokeControl)
        {
            ThreadOperations.RunMethodAsync<object>(
                delegate
                {
                    doWorkDelegate();
                    return null;
                },
                doWorkExceptionDelegate,
                runWorkerCompletedDelegate != null
                    ? (Action<object>)delegate(object t)
                        {
                            runWorkerCompletedDelegate();
                        }
                    : null,
                invokeControl);
        }

        /// <summary>
        /// Executes the operation in another thread with no limitation on execution time.
        /// When the work delegate has completed, the exception delegate will be run
        /// within a try/catch block.  Any exceptions that occur during the doWorkExceptionDelegate will be logged.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        /// <param name="doWorkExceptionDelegate"></param>
        /// <param name="runWorkerCompletedDelegate"></param>
        public static void RunMethodAsync<T>(
            CommonTypes.Func<T> doWorkDelegate,
            Action<Exception> doWorkExceptionDelegate,
            Action<T> runWorkerCompletedDelegate,
            Control invokeControl)
        {
            StoppableBackgroundWorker backgroundWorker;
            ThreadOperations.RunMethodAsync(doWorkDelegate, doWorkExceptionDelegate,
                runWorkerCompletedDelegate, invokeControl, out backgroundWorker);
        }

        /// <summary>
        /// Executes the operation in another thread with no limitation on execution time.
        /// When the work delegate has completed, the exception delegate will be run
        /// within a try/catch block.  Any exceptions that occur during the doWorkExceptionDelegate will be logged.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        /// <param name="doWorkExceptionDelegate"></param>
        /// <param name="runWorkerCompletedDelegate"></param>
        public static void RunMethodAsync<T>(
            CommonTypes.Func<T> doWorkDelegate,
            Action<Exception> doWorkExceptionDelegate,
            Action<T> runWorkerCompletedDelegate)
        {
            StoppableBackgroundWorker backgroundWorker;
            ThreadOperations.RunMethodAsync(doWorkDelegate, doWorkExceptionDelegate,
                runWorkerCompletedDelegate, null, out backgroundWorker);
        }

        /// <summary>
        /// Executes the operation in another thread with no limitation on execution time.
        /// When the work delegate has completed, the exception delegate will be run
        /// within a try/catch block.  Any exceptions that occur during the doWorkExceptionDelegate will be logged.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        /// <param name="doWorkExceptionDelegate"></param>
        /// <param name="runWorkerCompletedDelegate"></param>
        internal static void RunMethodAsync<T>(
            CommonTypes.Func<T> doWorkDelegate,
            Action<Exception> doWorkExceptionDelegate,
            Action<T> runWorkerCompletedDelegate,
            Control invokeControl,
            out StoppableBackgroundWorker worker)
        {
            // The out parameter cannot be captured by the anonymous methods, so this local copy is
            // what the completion handler uses.
            worker = new StoppableBackgroundWorker();

            StoppableBackgroundWorker localWorker = worker;

            // Exceptions thrown by the caller's error handler are logged together with the
            // original, so they never escape onto the thread that handles completion.
            Action<Exception> wrappedDoWorkExceptionDelegate =
                delegate(Exception e)
                {
                    try
                    {
                        if (doWorkExceptionDelegate != null)
                        {
                            doWorkExceptionDelegate(e);
                        }
                    }
                    catch (Exception inner)
                    {
                        Log.Write("Exception occurred in doWorkExceptionDelegate", inner);
                        Log.Write("Original exception", e);
                    }
                };

            Action<T> wrappedRunWorkerCompletedDelegate =
                delegate(T args)
                {
                    try
                    {
                        if (runWorkerCompletedDelegate != null)
                        {
                            runWorkerCompletedDelegate(args);
                        }
                    }
                    catch (Exception ex)
                    {
                        wrappedDoWorkExceptionDelegate(ex);
                    }
                };


            worker.DoWork += delegate(object sender, System.ComponentModel.DoWorkEventArgs args)
            {
                args.Result = doWorkDelegate();
            };

            worker.RunWorkerCompleted += delegate(
                object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
            {
                ExceptionUtilities.Eat(delegate
                {
                    // The worker is unregistered before the callbacks run, so a callback that
                    // blocks does not keep StopAllRegisteredThreads waiting on this worker.
                    Unregister(localWorker);

                    if (args.Error != null)
                    {
                        // With a null control the callback runs directly on the thread that raised
                        // RunWorkerCompleted.
                        InvokeIfRequired(invokeControl, delegate
                        {
                            wrappedDoWorkExceptionDelegate(args.Error);
                        });
                    }
                    else if (runWorkerCompletedDelegate != null)
                    {
                        InvokeIfRequired(invokeControl, delegate
                        {
                            wrappedRunWorkerCompletedDelegate((T)args.Result);
                        });
                    }
                });
            };

            // Registered before it starts, so its completion cannot unregister it first.
            ThreadOperations.Register(worker);
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Executes an operation in another thread and blocks on the
        /// operation being completed.  This is sometimes useful when the UI thread
        /// has to do a lot of computation or a blocking operation.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        public static T RunMethodAsyncAndBlock<T>(CommonTypes.Func<T> doWorkDelegate)
        {
            // Results are captured through closures. With no control, the completion callbacks run
            // synchronously inside the worker's completion handling, before IsStopped becomes
            // true.
            T ret = default(T);
            Exception exception = null;

            StoppableBackgroundWorker backgroundWorker;
            ThreadOperations.RunMethodAsync<T>(doWorkDelegate, delegate(Exception x)
            {
                exception = x;
            }, delegate(T t)
            {
                ret = t;
            }, null, out backgroundWorker);

            Log.Assert(ThreadOperations.IsUiThreadCurrent(), "We should not attempt to pump events if we are not on UI thread");

            // Pumps messages while it waits, so the UI stays responsive. This also lets a
            // BackgroundWorker created on this thread deliver its completion here. Reentrant UI
            // events can run during this loop.
            while (!backgroundWorker.IsStopped)
            {
                Thread.Sleep(1);

                Application.DoEvents();
            }
            if (exception != null)
            {
                LogExceptionDecorator.Attach(exception);
                throw exception;
            }
            return ret;
        }

        /// <summary>
        /// Executes an operation in another thread with no limitation on execution
        /// time.  This returns a handle that can be used to check up on the operation,
        /// abort, or ultimately gather its return value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        public static AsyncMethodHandle<T> RunMethodAsync<T>(CommonTypes.Func<T> doWorkDelegate)
        {
            return new AsyncMethodHandle<T>(doWorkDelegate);
        }

        /// <summary>
        /// Runs the method on another thread while pumping events if we are on the UI thread,
        /// otherwise synchronously.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="doWorkDelegate"></param>
        public static T RunMethodIfRequired<T>(CommonTypes.Func<T> doWorkDelegate)
        {
            if (ThreadOperations.IsUiThreadCurrent())
            {
                return ThreadOperations.RunMethodAsyncAndBlock(doWorkDelegate);
            }
            else
            {
                return doWorkDelegate();
            }
        }

        /// <summary>
        /// Runs the method on another thread while pumping events if we are on the UI thread,
        /// otherwise synchronously.
        /// </summary>
        /// <param name="doWorkDelegate"></param>
        public static void RunMethodIfRequired(CommonTypes.Action doWorkDelegate)
        {
            CommonTypes.Func<object> lambda =
                delegate
                {
                    doWorkDelegate();
                    return null;
                };

            RunMethodIfRequired<object>(lambda);
        }

        private class EncapsulatedException : Exception
        {
            public Exception OriginalException { get; private set; }

            public EncapsulatedException(Exception ex)
            {
                this.OriginalException = ex;
            }
        }


        /// <summary>
        /// When async is true the call returns default(T) immediately, and exceptions raised on the
        /// UI thread are not passed back to the caller.
        /// </summary>
        private static T InvokeIfRequiredImpl<T>(Control control, CommonTypes.Func<T> action, bool async)
        {
            T ret = default(T);

            if (control != null && control.InvokeRequired)
            {
                // in winforms invocation, we are likely running on the UI thread, or we're
                // very confused.  Either way, we can't send an exception back from the UI thread - that
                // might lead to some weird UI behaviour later if/when the UI thread gets unlocked back
                // into its event handling loop. That is why we wrap with some exceptioninfo-smuggler.
                CommonTypes.Action lambda =
                    delegate()
                    {
                        try
                        {
                            ret = action();
                        }
                        catch (Exception ex)
                        {
                            LogExceptionDecorator.Attach(ex);
                            throw new EncapsulatedException(ex);
                        }
                    };

                if (async)
                {
                    control.BeginInvoke(lambda);
                }
                else
                {
                    try
                    {
                        control.Invoke(lambda);
                    }
                    catch (EncapsulatedException eex)
                    {
                        // The original exception is unwrapped so that callers of the synchronous
                        // path see the real error type.
                        throw eex.OriginalException;
                    }
                }
            }
            else
            {
                Log.Assert(control == null || IsUiThreadCurrent(), "Control.InvokeRequired == false but we are not on the UI thread");
                ret = action();
            }

            return ret;
        }

        /// <summary>
        /// Runs the action on a control's thread if the control requires invocation otherwise
        /// executes synchronously.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        public static void InvokeIfRequired(Control control, CommonTypes.Action action)
        {
            InvokeIfRequiredImpl<bool>(control,
                delegate
                {
                    action();
                    return false;
                }, false);
        }

        /// <summary>
        /// Runs the action on a control's thread if the control requires invocation otherwise
        /// executes synchronously.
        /// </summary>
        /// <param name="action"></param>
        /// <param name="control"></param>
        public static void BeginInvokeIfRequired(Control control, CommonTypes.Action action)
        {
            InvokeIfRequiredImpl<bool>(control,
                delegate
                {
                    action();
                    return false;
                }, true);
        }

        /// <summary>
        /// Runs the action on a control's thread if the control requires invocation otherwise
        /// executes synchronously.
        /// 
        /// This will wait for the result to finish.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action"></param>
        /// <param name="control"></param>
        public static T InvokeIfRequired<T>(Control control, CommonTypes.Func<T> action)
        {
            return InvokeIfRequiredImpl<T>(control, action, false);
        }

        /// <summary>
        /// Once a stop has been requested, newly registered work is stopped right away instead of
        /// being tracked.
        /// </summary>
        public static void Register(IStoppable process)
        {
            lock (threads)
            {
                if (state != ThreadState.Running)
                {
                    process.Stop();
                }
                else
                {
                    threads.Add(process);
                }
            }
        }

        /// <summary>
        /// Does nothing unless the state is Running. This keeps StopAllRegisteredThreads' iteration
        /// from changing the list while it holds it.
        /// </summary>
        public static void Unregister(IStoppable process)
        {
            lock (threads)
            {
                if (state == ThreadState.Running)
                {
                    threads.Remove(process);
                }
            }
        }

        internal static void ResetRunningState()
        {
            state = ThreadState.Running;
        }

        public static void StopAllRegisteredThreads()
        {
            lock (threads)
            {
                // The lock is held for the whole shutdown, so Register and Unregister calls from
                // other threads block until it finishes.
                state = ThreadState.StopRequested;

                // Iterate a small number of times.  Each iteration we hit the threads asking
                // them to go away and then we do up to one-seconds-worth of DoEvents() calls.

                // The thread can be removed from the threads list by the stopping mechanism.
                // BackgroundWorker will execute its Unregister() mechanism upon referring to
                // the UI thread, so the UI from this function and the UI has to be spinning
                // for that unregister to go through
                if (threads.Count > 0)
                {
                    // note that there is a chance we'll be stopping the same thread multiple times
                    // here.  if that becomes a problem, we can move some member data into the
                    // IStoppable classes to handle that case.
                    foreach (IStoppable thread in threads)
                    {
                        try
                        {
                            thread.Stop();
                        }
                        catch (Exception ex)
                        {
                            Log.Write(ex);
                        }
                    }

                    // Runs up to 501 passes, each pumping messages once and then sleeping 2 ms,
                    // so the work is given about a second to stop.
                    for (int iterations = 0; iterations <= 500; iterations++)
                    {
                        List<IStoppable> newList = new List<IStoppable>();

                        // Find out which are still alive.
                        foreach (IStoppable thread in threads)
                        {
                            if (!thread.IsStopped)
                            {
                                newList.Add(thread);
                            }
                        }

                        threads = newList;
                        Application.DoEvents();

                        if (threads.Count <= 0)
                        {
                            break;
                        }
                        Thread.Sleep(2);
                    }
                }
                // After this, Register stops every new item, until ResetRunningState is called.
                state = ThreadState.Stopped;
            }
        }

        public static void DelayInvoke(CommonTypes.Action action, uint delayMillis)
        {
            System.Threading.Timer timer = null;
            // This is a one-shot timer. The local reference keeps it reachable in the closure
            // until it fires and disposes itself. It is started only once the local is assigned.
            // The action runs on a thread-pool thread, and its exceptions are swallowed.
            timer = new System.Threading.Timer(
                delegate(object o)
                {
                    ExceptionUtilities.Eat(action);
                    timer.Dispose();
                }, null, System.Threading.Timeout.Infinite, System.Threading.Timeout.Infinite);
            timer.Change(delayMillis, System.Threading.Timeout.Infinite);
        }


        /// <summary>
        /// Until this is called, or after ForgetCurrentUiThread, uiThreadId is -1, so
        /// IsUiThreadCurrent is always false.
        /// </summary>
        public static void CaptureUiThreadAsCurrent()
        {
            uiThreadId = Thread.CurrentThread.ManagedThreadId;
        }

        public static void ForgetCurrentUiThread()
        {
            ThreadOperations.uiThreadId = -1;
        }

        public static bool IsUiThreadCurrent()
        {
            return Thread.CurrentThread.ManagedThreadId == uiThreadId;
        }
    }
}
