/*
 * Supplies two TimeProviders: a default one and one for the dispatcher.
 */
namespace EvriLix.Shared.Contracts.Reactive;

public interface ITimeProvidersSource
{
    TimeProvider Default { get; }

    TimeProvider Dispatcher { get; }
}
