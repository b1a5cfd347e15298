/*
 * Starts actions on Task.Factory behind ITaskFactory; the two-argument form passes the source's
 * token, so an already-cancelled token keeps the action from ever running.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrireBex.Infrastructure.Threading
{
    public class TaskFactoryWrapper : ITaskFactory
    {
        public TaskFactoryWrapper()
        {
        }

        public Task CrearNuevaTarea(Action action, CancellationTokenSource cancellationToken)
        {
            return Task.Factory.StartNew(action, cancellationToken.Token);
        }

        public Task CrearNuevaTarea(Action action)
        {
            return Task.Factory.StartNew(action);
        }
    }
}
