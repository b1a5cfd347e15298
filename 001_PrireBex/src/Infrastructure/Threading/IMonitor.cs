/*
 * Lock-object signalling contract: pulse waiters, or wait with a millisecond timeout.
 */
namespace PrireBex.Infrastructure.Threading
{
    public interface IMonitor
    {
        void Pulse(object obj);
        void Wait(object obj, int millisecondsTimeout);
    }
}
