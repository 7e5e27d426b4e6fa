/*
 * Exception type that carries only a message, with no extra data.
 */
using System;

namespace EvriLix.Authentication
{
    public class OAuthNotInitializedException : Exception
    {
        public OAuthNotInitializedException(string message) : base(message) { }
    }
}
