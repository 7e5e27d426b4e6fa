/*
 * IPC exception for payload problems and the base of the not-found and deserialization exceptions.
 * The parameterless form uses the localized payload message.
 */
using EvriLix.Data.Languages;
using System;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class PayloadException : IpcException
    {
        public PayloadException() : base(Errors.PayloadExceptionMessage)
        {
        }

        public PayloadException(Exception innerException) : base(Errors.IpcExceptionMessage, innerException)
        {
        }

        public PayloadException(string message) : base(message)
        {
        }

        public PayloadException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
