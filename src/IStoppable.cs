/*
 * Contract for something that can be stopped and reports whether it is.
 */
namespace PeldaDex.Common
{
    public interface IStoppable
    {
        bool IsStopped { get; }
        void Stop();
    }
}
