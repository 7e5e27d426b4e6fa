/*
 * Base exception for authentication failures, carrying a message and optionally the exception that
 * caused it.
 */
using System;

namespace Melranex.Authentication.Exceptions {
    public class AuthenticationException : Exception {
        public AuthenticationException(string message) :
            base(message) {
        }

        public AuthenticationException(string message, Exception innerException) :
            base(message, innerException) {
        }
    }
}
