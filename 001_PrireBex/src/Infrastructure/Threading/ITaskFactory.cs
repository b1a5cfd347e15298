/*
 * Contract for starting an action as a Task, optionally tied to a cancellation source.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace PrireBex.Infrastructure.Threading
{
    public interface ITaskFactory
    {
        Task CrearNuevaTarea(Action action, CancellationTokenSource cancellationToken);
        Task CrearNuevaTarea(Action action);
    }
}
