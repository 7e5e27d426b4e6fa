/*
 * Singleton created on start for Explorer that turns login changes into events. Authenticated
 * passes on the given user, while Unauthenticated receives a new user marked not authenticated.
 * Both are raised synchronously and skipped when nothing is subscribed.
 */
using EvriLix.Core.UserSession;
using EvriLix.SystemBase.Utils;
using System;

namespace EvriLix.Services
{
    [AppScope(
        scope: Scope.Singleton,
        createOnStart: true,
        appUsing: AppUsing.Explorer)]
    public class UserAuthenticator : IUserAuthenticator
    {
        public event EventHandler<UserEventArgs> Unauthenticated;
        public event EventHandler<UserEventArgs> Authenticated;

        public void OnUserUnauthenticated()
        {
            var args = new UserEventArgs(new User { IsAuthenticated = false });
            Unauthenticated?.Invoke(this, args);
        }

        public void OnUserAuthenticated(User user)
        {
            Authenticated?.Invoke(this, new UserEventArgs(user));
        }
    }
}
