/*
 * Exposes forbidden action targets as a stream of string arrays, one batch per emission.
 */
using R3;

namespace EvriLix.Shared.Contracts;

public interface IInvalidReconciledActionsSource
{
    Observable<string[]> ForbiddenActionsTargets { get; }
}
