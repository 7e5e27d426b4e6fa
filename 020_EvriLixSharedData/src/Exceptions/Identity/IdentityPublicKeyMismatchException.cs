/*
 * Parameterless exception with a fixed message about a server-provided identity public key that
 * does not match.
 */
namespace EvriLix.Shared.Data.Exceptions.Identity;

public class IdentityPublicKeyMismatchException : Exception
{
    public IdentityPublicKeyMismatchException()
        : base("Server-provided identity public key does not match the key derived from the private key.") { }
}
