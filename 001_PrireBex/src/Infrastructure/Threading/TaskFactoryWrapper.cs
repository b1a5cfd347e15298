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
            // The token only stops a task that has not started yet; a running action has to check
            // it itself.
            Task Tarea = Task.Factory.StartNew(action, cancellationToken.Token);
            return Tarea;
        }

        public Task CrearNuevaTarea(Action action)
        {
            Task Tarea = Task.Factory.StartNew(action);
            return Tarea;
        }
    }
}
