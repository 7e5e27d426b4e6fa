using System;
using System.Threading.Tasks;
using EvriLix.Data.Enums;

namespace EvriLix.Core.UserSession
{
    /// <summary>
    /// The signed-in user of this process: set at sign-in, refreshed while signed in, cleared at
    /// sign-out.
    /// </summary>
    public interface ICurrentUser
    {
        User User { get; }

        bool IsAuthenticated { get; }

        /// <summary>
        /// Another user was set.
        /// </summary>
        event EventHandler UserChanged;

        /// <summary>
        /// The user was set, refreshed or cleared.
        /// </summary>
        event EventHandler UserUpdated;

        Task SetUser(User user);

        void SetUserPlan(UserPlan userPlan);

        void Clear(bool isUnauthenticated = true);
    }
}
