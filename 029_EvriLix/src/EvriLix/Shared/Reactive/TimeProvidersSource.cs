/*
 * Hands out the time providers used for scheduling: the system clock, and a cached provider that
 * runs timer work on a WPF dispatcher at background priority.
 */
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Extensions;
using R3;
using System;
using System.Windows;
using System.Windows.Threading;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace EvriLix.Shared.Reactive;

public class TimeProvidersSource : ITimeProvidersSource
{
    /// <summary>
    /// When set, takes precedence over the application's dispatcher.
    /// </summary>
    private readonly Dispatcher? _explicitDispatcher;

    public TimeProvidersSource(Dispatcher? explicitDispatcher = null)
    {
        _explicitDispatcher = explicitDispatcher;
    }

    public TimeProvider Default => TimeProvider.System;

    /// <summary>
    /// Filled on the first successful read of Dispatcher; a read that throws leaves it null, so the
    /// next read tries again.
    /// </summary>
    private TimeProvider? _dispatcher;

    public TimeProvider Dispatcher
    {
        get
        {
            if (_dispatcher is not null)
            {
                return _dispatcher;
            }

            var dispatcher = _explicitDispatcher
                ?? Application.Current?.Dispatcher
                ?? throw new InvalidOperationException(
                    "No dispatcher available: Application.Current is null and no dispatcher was injected. " +
                    "Non-WPF hosts must inject the dispatcher captured on their pumped main thread.");

            return _dispatcher = new WpfDispatcherTimeProvider(DispatcherPriority.Background, dispatcher);
        }
    }
}
