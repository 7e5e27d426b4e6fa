/*
 * Selects whether Eme.Transform decrypts or encrypts the data it is given.
 */
namespace EvriLix.FileSystem.Mounter.Helpers.Crypto {
    public enum EmeDirection {
        Decrypt = 0,
        Encrypt = 1,
    }
}
