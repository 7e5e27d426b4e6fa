using System;

namespace EvriLix.FileSystem.Shared
{
    /// <summary>
    /// Wraps I/O failures around locker paths in a type of its own.
    /// </summary>
    public class LockerIOException : Exception
    {
        public LockerIOException()
        {
        }

        public LockerIOException(string message) : base(message)
        {
        }

        /// <summary>
        /// Reuses the inner exception's message.
        /// </summary>
        public LockerIOException(Exception ex) : base(ex.Message, ex)
        {
        }

        public LockerIOException(string message, Exception ex) : base(message, ex)
        {
        }
    }
}
