namespace PeldaDex.Common
{
    /// <summary>
    /// The delegate types the library passes around. Unlike System.Func, the result type comes
    /// first: Func&lt;int, T&gt; takes a T and returns an int.
    /// </summary>
    public static class CommonTypes
    {
        public delegate void Action();

        public delegate void Action<T1, T2>(T1 arg1, T2 arg2);

        public delegate TResult Func<TResult>();

        public delegate TResult Func<TResult, T>(T arg);

        public delegate TResult Func<TResult, T1, T2>(T1 arg1, T2 arg2);
    }
}
