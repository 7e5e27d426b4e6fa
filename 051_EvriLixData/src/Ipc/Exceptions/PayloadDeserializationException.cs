/*
 * Payload exception that keeps the raw payload text that failed to deserialize. Its message is
 * either given or the localized default.
 */
using EvriLix.Data.Languages;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class PayloadDeserializationException : PayloadException
    {
        public string Payload { get; }

        public PayloadDeserializationException(string message, string payload) : base(message)
        {
            Payload = payload;
        }

        public PayloadDeserializationException(string payload) : base(Errors.PayloadDeserializationExceptionMessage) => Payload = payload;
    }
}
