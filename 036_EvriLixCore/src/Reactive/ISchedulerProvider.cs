/*
 * Exposes Rx IScheduler instances through properties, so callers pick current thread, dispatcher,
 * immediate, new thread, thread pool or task pool scheduling from one provider.
 */
using System.Reactive.Concurrency;

namespace EvriLix.Core.Reactive
{
    public interface ISchedulerProvider
    {
        IScheduler CurrentThread { get; }
        IScheduler Dispatcher { get; }
        IScheduler Immediate { get; }
        IScheduler NewThread { get; }
        IScheduler ThreadPool { get; }
        // IScheduler Task Pool Scheduler for managing Task objects.
        // https://github.com/dotnet/reactive/blob/f3444beaebe047a9294cbfcf72a63d612d121d54/Rx.NET/Source/src/System.Reactive/Concurrency/Scheduler.cs#L604
        IScheduler TaskPool { get; }
    }
}
