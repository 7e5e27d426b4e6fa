using System;
using System.Windows;
using System.Windows.Threading;
using EvriLix.Shared.Contracts;
using R3;

namespace EvriLix.Shared;

/// <summary>
/// Default implementation of <see cref="ITimeProvidersSource"/>.
/// <see cref="Dispatcher"/> resolves lazily on first access and caches the resulting time provider.
/// This is so client modules and tests can use <see cref="TimeProvider"/>
/// instead of reaching for <c>Application.Current.Dispatcher</c> directly.
/// </summary>
/// <param name="explicitDispatcher">
/// Optional explicit <see cref="Windows.Threading.Dispatcher"/>. <br/>
/// When <c>null</c>, <see cref="Dispatcher"/> uses <c>Application.Current.Dispatcher</c>. <br/>
/// Should not be needed in practice for existing UI-integration. <br/>
/// Pass an explicit dispatcher for new hosts (console/headless deployments or test harnesses)
/// where <c>Application.Current</c> is unavailable. <br/>
/// The dispatcher must be captured on the host's pumped main thread.
/// </param>
public class TimeProvidersSource(Dispatcher? explicitDispatcher = null) : ITimeProvidersSource, EvriLix.Shared.Contracts.Reactive.ITimeProvidersSource
{
    public TimeProvider Default => TimeProvider.System;

    public TimeProvider Dispatcher
    {
        get
        {
            // After the first successful resolve, the same provider is returned even if
            // Application.Current changes later.
            if (_dispatcherRetrieved is not null) return _dispatcherRetrieved;

            // An injected dispatcher wins over Application.Current. If the throw fires, nothing is
            // cached, so a later call tries again.
            Dispatcher dispatcher = explicitDispatcher
                ?? System.Windows.Application.Current?.Dispatcher
                ?? throw new InvalidOperationException(
                    "No dispatcher available: Application.Current is null and no dispatcher was injected. " +
                    "Non-WPF hosts must inject the dispatcher captured on their pumped main thread.");

            // At Background priority, ticks run after input and render work queued on this
            // dispatcher.
            return _dispatcherRetrieved = new WpfDispatcherTimeProvider(DispatcherPriority.Background, dispatcher);
        }
    }

    private TimeProvider? _dispatcherRetrieved;
}
