using System;
using System.Threading;
using System.Threading.Tasks;
using EvriLix.Core.UserSession;

namespace EvriLix.Core.Upgrade
{
    /// <summary>
    /// Asks the API whether the user's plan has changed (an upgrade), and tells the listeners when it has.
    /// </summary>
    public interface IApiUpgrader
    {
        event EventHandler<UserEventArgs> UserSubscriptionChanged;

        Task<bool> CheckIfUpgraded(CancellationToken cancellationToken);
    }
}
