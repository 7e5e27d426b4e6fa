/*
 * Parameterless ArgumentNullException subtype that sets no parameter name or custom message.
 */
using System;

namespace EvriLix.SysTray.Services.Update.Exceptions
{
    internal class UpdateServiceNotSetException : ArgumentNullException
    {
        public UpdateServiceNotSetException()
        {
        }
    }
}
