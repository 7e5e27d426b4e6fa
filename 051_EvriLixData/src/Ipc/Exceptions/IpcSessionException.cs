/*
 * IPC exception for session problems. The parameterless form uses its own localized message from
 * Errors.
 */
using EvriLix.Data.Languages;

namespace EvriLix.Data.Ipc.Exceptions
{
    public class IpcSessionException : IpcException
    {
        public IpcSessionException() : base(Errors.IpcSessionExceptionMessage)
        {
        }

        public IpcSessionException(string message) : base(message)
        {
        }
    }
}
