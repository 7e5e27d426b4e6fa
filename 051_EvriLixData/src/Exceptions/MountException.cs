/*
 * Exception type for mount failures, with the three usual constructors: none, a message, or a
 * message and an inner exception.
 */
using System;

namespace EvriLix.Data.Exceptions
{
    public class MountException : Exception
    {
        public MountException() : base()
        {
        }

        public MountException(string message) : base(message)
        {
        }

        public MountException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
