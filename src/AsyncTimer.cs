namespace PeldaDex.Common {
  using System;
  using System.Threading;

  /// <summary>
  /// Starts a timer, which will execute the supplied Action at the given interval, on a background threadpool
  /// thread that by default is of a lowpriority.<br>
  /// Caller must call Stop to end the timer, otherwise it will execute until the application terminates.
  /// </summary>
  public class AsyncTimer : IStoppable {
    /// <summary>
    /// The timer object is kept in a field so it stays referenced and cannot be collected while it
    /// is running.
    /// </summary>
    private Timer timer;
    private CommonTypes.Action action;
    private Action<Exception> exceptionDelegate;
    protected ThreadState state;

    /// <summary>
    /// Allows only one run at a time. A tick that cannot take the semaphore within 500 ms is
    /// skipped, not queued.
    /// </summary>
    readonly private Semaphore semaphore = new Semaphore(1, 1);
    private const int LockTimeout = 500;
    public int Interval { get; private set; }

    public AsyncTimer(int delay, int interval, CommonTypes.Action action, Action<Exception> exceptionDelegate) {
      this.action = action;
      this.exceptionDelegate = exceptionDelegate;
      this.Interval = interval;
      this.timer = new Timer(RunAsync, null, delay, Interval);
      ThreadOperations.Register(this);
    }

    public AsyncTimer(int interval, CommonTypes.Action action, Action<Exception> exceptionDelegate)
      : this(0, interval, action, exceptionDelegate) {
    }

    public virtual void RunAsync(object stateInfo) {
      Run(null);
    }

    protected void Run(CommonTypes.Action finallyAction) {
      ExceptionUtilities.Eat(() => {
        if (semaphore.WaitOne(LockTimeout, false)) {
          try {
            // If running then let go.
            if (state == ThreadState.Running) {
              try {
                // Do the thing.
                action();
              } catch (Exception e) {
                if (exceptionDelegate != null) {
                  exceptionDelegate.Invoke(e);
                }
              } finally {
                if (finallyAction != null) {
                  finallyAction();
                }
              }
            }
          } finally {
            semaphore.Release();
          }
        }
      });
    }

    protected void ChangeTimerInterval(int delay, int interval) {
      // While a stop is pending or complete, interval changes are ignored, so a finishing run
      // cannot restart a disposed timer. Interval is set first, so a run that the change starts
      // at once reads the new one.
      if (state == ThreadState.Running) {
        this.Interval = interval;
        this.timer.Change(delay, interval);
      }
    }

    public bool IsStopped {
      get { return state == ThreadState.Stopped; }
    }

    public void Stop() {
      // StopRequested is set first so that any runs still waiting for the semaphore see it and do
      // nothing.
      state = ThreadState.StopRequested;
      bool locked = false;
      try {
        // If the lock is not taken within the timeout, the timer is disposed anyway, even while a
        // run may still be in progress.
        locked = semaphore.WaitOne(LockTimeout, false);
        ThreadOperations.Unregister(this);
        timer.Dispose();
      } finally {
        state = ThreadState.Stopped;
        if (locked) {
          semaphore.Release();
        }
      }
    }
  }
}
