/*
 * Contract pairing authentication events with methods that report a user signing in or out.
 */
using System;
using EvriLix.Core.UserSession;

namespace EvriLix.Services
{
    public interface IUserAuthenticator
    {
        event EventHandler<UserEventArgs> Authenticated;
        event EventHandler<UserEventArgs> Unauthenticated;

        void OnUserAuthenticated(User user);

        void OnUserUnauthenticated();
    }
}
