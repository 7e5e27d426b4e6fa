/*
 * Internal exception type whose only constructor passes a message and inner cause straight to the
 * base Exception.
 */
using System;

namespace EvriLix.Cloud.CloudKeys.Exceptions
{
    internal class LegacyKeychainDecryptionException : Exception
    {
        public LegacyKeychainDecryptionException(string message, Exception exception) : base(message, exception)
        {
        }
    }
}
