/*
 * Raised when a file index operation cannot run, such as on an uninitialized index; it only
 * forwards message and inner exception to LockerCoreException.
 */
using System;

using EvriLix.Core.Exception;


namespace EvriLix.FileIndex.Exceptions
{
    public class FileIndexOperationException : LockerCoreException
    {
        public FileIndexOperationException()
        {
        }

        public FileIndexOperationException(string message)
            : base(message)
        {
        }

        public FileIndexOperationException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
