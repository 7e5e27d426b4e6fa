/*
 * Gives read-only access to the current User through a property.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.Users;

public interface ICurrentUserProvider
{
    User User { get; }
}
