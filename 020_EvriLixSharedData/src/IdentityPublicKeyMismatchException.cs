/*
 * Parameterless exception whose fixed message says the server identity public key differs from the
 * derived key.
 */
using System;

namespace EvriLix.Shared.Data;

public class IdentityPublicKeyMismatchException : Exception
{
    public IdentityPublicKeyMismatchException()
        : base("Server-provided identity public key does not match the key derived from the private key.")
    {
    }
}
