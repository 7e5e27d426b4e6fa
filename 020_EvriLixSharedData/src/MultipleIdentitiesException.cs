/*
 * Exception listing every one of the user's identity IDs, comma-separated, in its message.
 */
using System;

namespace EvriLix.Shared.Data;

public class MultipleIdentitiesException : Exception
{
    public MultipleIdentitiesException(Guid[] identityIds)
        : base($"User has multiple identities, identity ids: {string.Join(", ", identityIds)}")
    {
    }
}
