using System;

namespace PeldaDex.Common
{
    /// <summary>
    /// Helper methods for monitoring or cancelling a long-running operation
    /// </summary>
    public class Progress
    {
        public delegate void ProgressCallback(float progress);

        public class CancelContext
        {
            /// <summary>
            /// Raised synchronously from the setter, on whichever thread sets IsCanceled to true.
            /// </summary>
            public EventHandler OnCancel;

            private bool canceled;
            public bool IsCanceled
            {
                get { return this.canceled; }
                set
                {
                    this.canceled = value;
                    // The event fires on every assignment of true, even when the flag was already
                    // set.
                    if (value && this.OnCancel != null) this.OnCancel(this, new EventArgs());
                }
            }
        }

        /// <summary>
        /// Adjusts a progress callback to scale progress to a different range
        /// </summary>
        /// <param name="cb">The progress callback to modify</param>
        /// <param name="offset">The starting offset (i.e. start progress) of the range</param>
        /// <param name="scale">The scale (i.e. how much into view progress will move) of the range</param>
        /// <returns>A new callback that will call the original with the modified progress</returns>
        public static ProgressCallback Scale(ProgressCallback cb, float offset, float scale)
        {
            // A null callback stays null, so callers can keep testing for null before calling it.
            if (cb == null) return null;
            // Maps 0..1 onto offset..offset+scale, for example offset 0.2 and scale 0.8 turn 0.5
            // into 0.6.
            return progress => cb(progress * scale + offset);
        }
    }
}
