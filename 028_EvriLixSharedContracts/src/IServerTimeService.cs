/*
 * Initializes and returns server time, and reports whether time is in sync.
 */
namespace EvriLix.Shared.Contracts;

public interface IServerTimeService
{
    bool IsTimeInSync { get; }

    DateTimeOffset GetServerTime();

    Task InitializeServerTime();
}
