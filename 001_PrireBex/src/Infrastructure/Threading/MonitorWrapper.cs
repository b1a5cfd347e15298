/*
 * Forwards Pulse and Wait to System.Threading.Monitor behind IMonitor; both calls need the caller
 * to hold the lock on obj.
 */
using System.Threading;


namespace PrireBex.Infrastructure.Threading
{
    public class MonitorWrapper : IMonitor
    {
        public MonitorWrapper()
        {
        }

        public void Pulse(object obj)
        {
            Monitor.Pulse(obj);
        }

        public void Wait(object obj, int millisecondsTimeout)
        {
            Monitor.Wait(obj, millisecondsTimeout);
        }
    }
}
