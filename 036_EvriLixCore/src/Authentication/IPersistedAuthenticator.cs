/*
 * Signs a user in and out and raises events when authentication, unauthentication, token updates
 * or user verification happen.
 */
using EvriLix.Core.Functional;
using EvriLix.Data.Enums;
using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.UserSession;

namespace EvriLix.Core.Authentication
{
    public interface IPersistedAuthenticator
    {

        Task<Result> Authenticate(LoginType loginType);

        /// <summary>
        /// Unlike the LoginType overload, which returns a plain Result, this one yields the
        /// signed-in User on success.
        /// </summary>
        Task<Result<User>> Authenticate(CancellationToken cancellationToken);

        Task<Result<User>> CheckToken(string exchangeToken);

        Task Unauthenticate();

        void UserUnauthenticated();

        event EventHandler<UserEventArgs> Unauthenticated;

        event EventHandler<UserEventArgs> Authenticated;

        event EventHandler TokensUpdated;

        event EventHandler UserVerified;

        /// <summary>
        /// This is the method form of UserVerified, as UserUnauthenticated is for unauthentication;
        /// both return void, so callers get no result back.
        /// </summary>
        void OnUserVerified();

        Task<Result> UpdateTokensFromStorage();

    }
}
