using System;

namespace EvriLix.Api
{
    /// <summary>
    /// A call that the API answered with a failure; the message is the server's error or the status.
    /// </summary>
    public class ApiException : Exception
    {
        public ApiException(string message) : base(message)
        {
        }
    }
}
