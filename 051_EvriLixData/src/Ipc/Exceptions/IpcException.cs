/*
 * Base exception for inter-process communication errors. Constructors without a message use the
 * localized general IPC message from Errors, with or without an inner exception.
 */
using EvriLix.Data.Languages;
using System;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class IpcException : Exception
    {
        public IpcException() : base(Errors.IpcExceptionMessage)
        {
        }

        public IpcException(Exception innerException) : base(Errors.IpcExceptionMessage, innerException)
        {
        }

        public IpcException(string message) : base(message)
        {
        }

        public IpcException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
