/*
 * Hash algorithm choices: SHA-1 and 256-bit BLAKE2b, valued 0 and 1.
 */
namespace EvriLix.Shared.Data
{
    public enum HashType
    {
        Sha1,
        Blake2b256
    }
}
