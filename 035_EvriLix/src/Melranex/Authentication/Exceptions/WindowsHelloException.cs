/*
 * Windows Hello authentication failure; because it derives from AuthenticationException, code
 * catching that base type also catches this one.
 */
using System;

// ReSharper disable once CheckNamespace
namespace Melranex.Authentication.Exceptions {
    public class WindowsHelloException : AuthenticationException {
        public WindowsHelloException(string message) : base(message) {
        }

        public WindowsHelloException(string message, Exception innerException) : base(message,
            innerException) {
        }
    }
}
