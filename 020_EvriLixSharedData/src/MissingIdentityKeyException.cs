/*
 * Exception whose message names the identity ID that lacks a key.
 */
using System;

namespace EvriLix.Shared.Data;

public class MissingIdentityKeyException : Exception
{
    public MissingIdentityKeyException(Guid identityId)
        : base($"Identity key is missing. Identity id: {identityId}")
    {
    }
}
