using System;

namespace EvriLix.Api.HttpHandlers
{
    /// <summary>
    /// Raised by the token handler with the token pair it renewed, for its listeners to store and pass on.
    /// </summary>
    public class AuthenticationTokenRenewedEventArgs : EventArgs
    {
        public AuthenticationTokenRenewedEventArgs(AuthenticationTokenPair tokenPair)
        {
            TokenPair = tokenPair;
        }

        public AuthenticationTokenPair TokenPair { get; }
    }
}
