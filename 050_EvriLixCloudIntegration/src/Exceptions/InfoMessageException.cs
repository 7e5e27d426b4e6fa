/*
 * Exception type that carries only a message string.
 */
using System;

namespace EvriLix.CloudIntegration.Exceptions {
    public class InfoMessageException : Exception {
        public InfoMessageException(string message) : base(message) {
        }
    }
}
