/*
 * Waits for a duration using the source's default time provider, so whichever provider is supplied
 * decides when the delay completes.
 */
using EvriLix.Shared.Contracts.Reactive;

namespace EvriLix.Shared.Services;

internal sealed class TimeProviderRetryDelay : IRetryDelay
{
    private readonly TimeProvider _timeProvider;

    public TimeProviderRetryDelay(ITimeProvidersSource timeProvidersSource)
    {
        _timeProvider = timeProvidersSource.Default;
    }

    public Task Wait(TimeSpan duration) =>
        Task.Delay(duration, _timeProvider);
}
