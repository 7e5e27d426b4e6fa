/*
 * Fixed version and data-encryption-key info strings for the key chain.
 */
namespace EvriLix.Authentication.Constants;

internal static class KeyChainConstants
{
    internal const string KEY_CHAIN_VERSION = "1.2.0";
    internal const string DATA_ENCRYPTION_KEY_INFO = "XChaCha20-Poly1305-IETF";
}
