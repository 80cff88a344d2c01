using System;

namespace PeldaDex.Common
{
    /// <summary>
    /// Establishes helper methods to simplify handling of exceptions.
    /// </summary>
    public static class ExceptionUtilities
    {
        /// <summary>
        /// Executes the given Action and reports unhandled exceptions.
        /// </summary>
        /// <param name="action">The Action to execute.</param>
        public static void Report(CommonTypes.Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // false is passed through to ReportUnhandledException. The exception never
                // propagates to the caller.
                CrashReportManager.Instance.ReportUnhandledException(ex, false);
            }
        }

        /// <summary>
        /// Executes the given Function (returning a value) and reports unhandled exceptions.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="action">Function to execute</param>
        /// <returns>Returns a value of type T</returns>
        public static T Report<T>(CommonTypes.Func<T> action)
        {
            try
            {
                return action();
            }
            catch (Exception ex)
            {
                CrashReportManager.Instance.ReportUnhandledException(ex, false);
            }
            // Reached only after a failure, so callers cannot tell a failure apart from a real
            // default(T) result.
            return default(T);
        }

        /// <summary>
        /// Executes the given Action and log any exceptions without reporting them in order to continue the program execution normally as exiting the action won't affect the outcome of the program execution.
        /// </summary>
        /// <param name="action">The Action to execute</param>
        /// <remarks>
        ///  This Eats all passed exceptions. Use it carefully.
        /// </remarks>
        public static void Eat(CommonTypes.Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                // Every exception type is caught, including OperationCanceledException, and only
                // logged.
                Log.Write(ex);
            }
        }

        /// <summary>
        /// Executes the given Action and log any exceptions without reporting them in order to continue with the default value as if exiting the function did return the value.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="function">Function to execute</param>
        /// <returns>Returns the value of the function it it succeeded, return null if failed</returns>
        /// <remarks>This Eats all passed exceptions. Use it carefully.</remarks>
        public static T Eat<T>(CommonTypes.Func<T> function)
        {
            try
            {
                return function();
            }
            catch (Exception ex)
            {
                Log.Write(ex);
            }
            // Returns default(T) on failure: null for reference types, zero or false for value
            // types.
            return default(T);
        }
    }
}
