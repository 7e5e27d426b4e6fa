/*
 * Implements retry waits with Task.Delay driven by the default TimeProvider, so a substituted
 * provider controls when each wait finishes.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Services;

namespace EvriLix.Shared;

internal sealed class TimeProviderRetryDelay : IRetryDelay
{
    private readonly TimeProvider _timeProvider;

    public TimeProviderRetryDelay(ITimeProvidersSource timeProvidersSource)
    {
        _timeProvider = timeProvidersSource.Default;
    }

    public Task Wait(TimeSpan duration)
    {
        return Task.Delay(duration, _timeProvider);
    }
}
