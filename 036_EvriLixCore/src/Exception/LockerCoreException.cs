using System;

namespace EvriLix.Core.Exception
{
    /// <summary>
    /// Base of the exceptions that the locker core throws, so that callers can catch them apart from
    /// other failures.
    /// </summary>
    public class LockerCoreException : System.Exception
    {
        public LockerCoreException()
        {
        }

        public LockerCoreException(string message)
            : base(message)
        {
        }

        public LockerCoreException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
