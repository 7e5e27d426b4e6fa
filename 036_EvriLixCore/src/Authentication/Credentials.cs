/*
 * Holds sign-in data: Credentials runs Guard checks on the email and password before storing them,
 * while AuthenticationTokens keeps its two token strings without any checks.
 */
using System.Security;
using EvriLix.Core.Extensions;

namespace EvriLix.Core.Authentication
{
    public sealed class Credentials
    {
        public Credentials(string email, SecureString password)
        {
            Guard.NotEmpty(email, nameof(email), null);
            Guard.NotEmpty(password, nameof(password));

            this.Email = email;
            this.Password = password;
        }

        public string Email { get; }

        /// <summary>
        /// This is the same SecureString the caller passed in, so disposing or changing it
        /// elsewhere affects this object.
        /// </summary>
        public SecureString Password { get; }
    }

    public class AuthenticationTokens : IAuthenticationTokens
    {
        public string AuthenticationToken { get; }

        public string RenewalToken { get; }

        public AuthenticationTokens(string authenticationToken, string renewalToken)
        {
            this.AuthenticationToken = authenticationToken;
            this.RenewalToken = renewalToken;
        }
    }
}
