using System.Reactive.Concurrency;
using EvriLix.Core.Reactive;

namespace EvriLix.Application.Schedulers
{
    /// <summary>
    /// The Rx schedulers of the WPF app; Dispatcher runs work on the UI thread of the application
    /// that exists when the provider is created.
    /// </summary>
    public class WpfSchedulerProvider : ISchedulerProvider
    {
        public IScheduler CurrentThread => Scheduler.CurrentThread;
        public IScheduler Dispatcher { get; } = new SynchronizationContextScheduler(new System.Windows.Threading.DispatcherSynchronizationContext(System.Windows.Application.Current?.Dispatcher ?? System.Windows.Threading.Dispatcher.CurrentDispatcher));
        public IScheduler Immediate => Scheduler.Immediate;
        public IScheduler NewThread => NewThreadScheduler.Default;
        public IScheduler ThreadPool => ThreadPoolScheduler.Instance;
        public IScheduler TaskPool => TaskPoolScheduler.Default;
    }
}
