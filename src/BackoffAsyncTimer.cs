namespace PeldaDex.Common {
  using System;

  /// <summary>
  /// Starts a background timer and executes the supplied Action every 'interval' milliseconds, but after each invocation,
  /// multiplies the interval by multiplier up to maxInterval in perpetuity so long as the timer is running.
  /// Adds a random value of up to plus or minus fudgeFactorPercent of the interval to avoid repeatable patterns.
  /// Caller must call Stop to end the timer, otherwise it will execute until the application terminates.
  /// </summary>
  public class BackOffAsyncTimer : AsyncTimer {
    private readonly int multiplier;
    private readonly int maxInterval;
    private readonly int fudgeFactorPercent;
    private readonly Random random = new Random();

    public BackOffAsyncTimer(int delay, int interval, int multiplier, int maxInterval, int fudgeFactorPercent,
      CommonTypes.Action action, Action<Exception> exceptionDelegate)
      : base(System.Threading.Timeout.Infinite, interval, action, exceptionDelegate) {
      this.multiplier = multiplier;
      this.maxInterval = maxInterval;
      // The percentage is clamped to the range 0 to 100.
      this.fudgeFactorPercent = Math.Min(Math.Max(0, fudgeFactorPercent), 100);
      // The timer is started only now, so its first run sees the fields above.
      ChangeTimerInterval(delay, interval);
    }

    public BackOffAsyncTimer(int interval, int multiplier,
      int maxInterval, int fudgeFactorPercent, CommonTypes.Action action, Action<Exception> exceptionDelegate)
      : this(0, interval, multiplier, maxInterval, fudgeFactorPercent, action, exceptionDelegate) {
    }

    public override void RunAsync(object stateInfo) {
      // The interval is grown after every run, including runs where the action throws, because it
      // is done in the finally block.
      Run(ChangeTimerInterval);
    }

    public virtual void ChangeTimerInterval() {
      // For example, an interval of 1000 with multiplier 2 and a maximum of 8000 gives 2000, then
      // 4000, then 8000, and stays at 8000. A very large product can overflow int.
      int newInterval = Math.Min(Interval * multiplier, maxInterval);
      int delay = GetRandomFudge();

      Log.Write(LogLevel.Trace, "interval: {0}, newInterval: {1}, randomFudge: {2}", Interval, newInterval, delay);

      // The next tick waits the current interval plus the fudge, and later ticks use the grown
      // interval. For example, 1000 with a fudge of -73 gives a delay of 927 and then an interval
      // of 2000.
      ChangeTimerInterval(Interval + delay, newInterval);
    }

    public int GetRandomFudge() {
      int fudge = Interval * fudgeFactorPercent / 100;

      // With an interval of 1000 and 10 percent, the fudge is -100 up to 99, because the upper
      // bound of Next is exclusive. When the fudge is 0 the result is 0.
      return random.Next(-1 * fudge, fudge);
    }
  }
}
