/*
 * Shared constants: an empty JSON secret, the tree, config and crypto format versions, and a
 * deprecated-URL marker string.
 */
namespace EvriLix.VaultManager;

internal static class VaultManagerConstants
{
    public const string DEFAULT_SECRET = "{}";
    public const string LOCKER_TREE_VERSION = "3.0.0";
    public const string LOCKER_CONFIG_VERSION = "3.0.0";
    public const int LOCKER_CRYPTO_VERSION = 1;
    public const string DEPRECATED_URL = "deprecated_url";
}
