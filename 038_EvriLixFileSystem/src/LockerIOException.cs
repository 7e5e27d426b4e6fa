/*
 * Exception subclass with the standard constructor set, including one that wraps another exception
 * and reuses its message.
 */
using System;

namespace EvriLix.FileSystem
{
    public class LockerIOException : Exception
    {
        public LockerIOException() { }
        public LockerIOException(string message) : base(message) { }
        public LockerIOException(Exception ex) : base(ex.Message, ex) { }
        public LockerIOException(string message, Exception ex) : base(message, ex) { }
    }
}
