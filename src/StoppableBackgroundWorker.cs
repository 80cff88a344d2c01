using System;
using System.ComponentModel;

namespace PeldaDex.Common
{
    /// <summary>
    /// Implementation of IStoppable for BackgroundWorker.
    /// </summary>
    internal class StoppableBackgroundWorker : BackgroundWorker, IStoppable
    {
        /// <summary>
        /// BackgroundWorker exposes no way to cancel work that is already running, so stopping
        /// relies on these flags and on the work finishing.
        /// </summary>
        bool started = false;
        bool finished = false;

        public StoppableBackgroundWorker()
        {
            // BackgroundWorker has no members of these names, and nothing reads them:
            // ThreadOperations reads results from the event arguments.
            this.Result = null;
            this.Error = null;
        }

        protected override void OnDoWork(DoWorkEventArgs e)
        {
            started = true;

            base.OnDoWork(e);
        }

        protected override void OnRunWorkerCompleted(RunWorkerCompletedEventArgs e)
        {
            base.OnRunWorkerCompleted(e);

            // Set only after the completion handlers return. A handler that blocks therefore keeps
            // IsStopped false.
            this.finished = true;
        }

        public object Result { get; set; }
        public Exception Error { get; set; }

        public bool IsStopped
        {
            get
            {
                // Stays false for a worker that never ran DoWork.
                return !this.IsBusy && started && finished;
            }
        }

        public void Stop()
        {
            // Currently unable to stop this thing.
        }
    }
}
