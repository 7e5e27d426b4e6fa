/*
 * Create and Update take a journal Guid and a LinkshareSpec, while GetInfo, GetProtection and
 * Revoke take a link share Guid. Each returns a RalveRiaOperation, typed when it yields a result,
 * and every method requires a cancellation token.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models.V4;

namespace EvriLix.Shared.Contracts.V4;

public interface IRalveRiaLinkshareOperations
{
    RalveRiaOperation Update(
        Guid journal,
        LinkshareSpec spec,
        CancellationToken cancellationToken
    );

    RalveRiaOperation<LinkshareCreationResult> Create(
        Guid journal,
        LinkshareSpec spec,
        CancellationToken cancellationToken
    );

    RalveRiaOperation<LinkshareInfo> GetInfo(Guid linkshareId, CancellationToken cancellationToken);

    RalveRiaOperation<LinkshareProtection> GetProtection(Guid linkshareId, CancellationToken cancellationToken);

    RalveRiaOperation Revoke(Guid linkshareId, CancellationToken cancellationToken);
}
