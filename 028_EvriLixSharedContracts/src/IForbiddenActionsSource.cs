/*
 * Exposes a stream of strings naming targets of forbidden actions.
 */
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface IForbiddenActionsSource
{
    Observable<string> ForbiddenActionsTargets { get; }
}
