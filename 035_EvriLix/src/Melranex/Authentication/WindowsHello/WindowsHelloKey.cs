/*
 * Holds a Windows Hello challenge together with the secret key derived from it, kept in a
 * SecureValue.
 */
using Melranex.SecureData;

namespace Melranex.Authentication.WindowsHello
{
    public sealed class WindowsHelloKey
    {
        public byte[] Challenge { get; }
        public SecureValue SecretKey { get; }

        public WindowsHelloKey(byte[] challenge, SecureValue secretKey)
        {
            Challenge = challenge;
            SecretKey = secretKey;
        }
    }
}
