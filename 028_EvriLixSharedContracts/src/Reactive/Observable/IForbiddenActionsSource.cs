/*
 * Emits forbidden-action targets one string at a time through R3.
 */
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IForbiddenActionsSource
{
    Observable<string> ForbiddenActionsTargets { get; }
}
