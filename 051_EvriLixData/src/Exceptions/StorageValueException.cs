/*
 * Exception that takes only a message, with no inner-exception overload.
 */
using System;

namespace EvriLix.Data.Exceptions
{
    public class StorageValueException : Exception
    {
        public StorageValueException(string message) : base(message)
        {
        }
    }
}
