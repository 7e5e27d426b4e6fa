/*
 * IPC exception signalling that a service has shut down. It defaults to its localized message from
 * Errors.
 */
using EvriLix.Data.Languages;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class ServiceShutDownException : IpcException
    {
        public ServiceShutDownException() : base(Errors.ServiceShutDownExceptionMessage)
        {
        }

        public ServiceShutDownException(string message) : base(message)
        {
        }
    }
}
