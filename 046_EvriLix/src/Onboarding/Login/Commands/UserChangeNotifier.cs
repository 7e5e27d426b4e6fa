/*
 * Forwards two outside events to the events sink: an unauthenticated user is reported as a change,
 * and a subscription change from the upgrader is reported as an update.
 */
using EvriLix.Core.Upgrade;
using EvriLix.Core.UserSession;
using EvriLix.Services.Authentication;

namespace EvriLix.Onboarding.Login.Commands
{
    public class UserChangeNotifier
    {
        public UserChangeNotifier(
            IUserAuthenticator authenticator,
            UserChangedEventsSink eventsSink,
            IApiUpgrader upgrader)
        {
            authenticator.Unauthenticated += async (_, e) => await eventsSink.NotifyOfChange(e.User);
            upgrader.UserSubscriptionChanged += (_, e) => eventsSink.NotifyOfUpdate(e.User);
        }
    }
}
