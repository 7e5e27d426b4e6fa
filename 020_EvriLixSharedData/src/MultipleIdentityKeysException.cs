/*
 * Exception whose message names the identity ID and lists all of its key IDs, comma-separated.
 */
using System;

namespace EvriLix.Shared.Data;

public class MultipleIdentityKeysException : Exception
{
    public MultipleIdentityKeysException(Guid identityId, Guid[] identityKeyIds)
        : base($"User has multiple identity keys. Identity id: {identityId}, Identity key ids: {string.Join(", ", identityKeyIds)}")
    {
    }
}
