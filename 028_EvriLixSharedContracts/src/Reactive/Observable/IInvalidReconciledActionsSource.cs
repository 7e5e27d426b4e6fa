/*
 * Emits string arrays, one per emission, through a property named ForbiddenActionsTargets.
 */
using R3;

namespace EvriLix.Shared.Contracts.Reactive.Observable;

public interface IInvalidReconciledActionsSource
{
    Observable<string[]> ForbiddenActionsTargets { get; }
}
