/*
 * Payload exception for a missing payload, with either a localized default message or a given one.
 */
using EvriLix.Data.Languages;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class PayloadNotFoundException : PayloadException
    {
        public PayloadNotFoundException() : base(Errors.PayloadNotFoundExceptionMessage)
        {
        }

        public PayloadNotFoundException(string message) : base(message)
        {
        }
    }
}
