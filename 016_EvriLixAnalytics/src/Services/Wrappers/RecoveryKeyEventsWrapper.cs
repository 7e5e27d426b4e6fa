/*
 * Sends recovery key screen and copy events to one of two services chosen by a flag: the auth
 * events service when isKeyChainSet is true, and the user onboarding events service otherwise.
 * Each call is awaited, so a failure in the chosen service reaches the caller.
 */
using System.Threading.Tasks;
using Melranex.Communication.Ipc.Annotations;
using Melranex.Communication.Ipc.AutoFac.Annotations;
using EvriLix.Core.Topics.Auth;
using EvriLix.Core.Topics.UserOnboarding;
using EvriLix.Core.Wrappers;

namespace EvriLix.Analytics.Services.Wrappers
{
    /// <summary>
    /// Registered as a singleton; it holds only the two services set in the constructor.
    /// </summary>
    [GrpcService(RegisterType.Singleton)]
    public class RecoveryKeyEventsWrapper : IRecoveryKeyEventsWrapper
    {
        private readonly IAuthEventsService _authEventsService;
        private readonly IUserOnboardingEventsService _userOnboardingEventsService;

        public RecoveryKeyEventsWrapper(
            IAuthEventsService authEventsService,
            IUserOnboardingEventsService userOnboardingEventsService)
        {
            _authEventsService = authEventsService;
            _userOnboardingEventsService = userOnboardingEventsService;
        }

        public async Task SendRecoveryKeyScreenToAnalytics(bool isKeyChainSet)
        {
            if (isKeyChainSet)
            {
                await _authEventsService.RecoveryKeyScreen();
            }
            else
            {
                await _userOnboardingEventsService.RecoveryKeyScreen();
            }
        }

        /// <summary>
        /// Uses the same flag split as the screen event.
        /// </summary>
        public async Task SendRecoveryKeyCopyToAnalytics(bool isKeyChainSet)
        {
            if (isKeyChainSet)
            {
                await _authEventsService.RecoveryKeyCopy();
            }
            else
            {
                await _userOnboardingEventsService.RecoveryKeyCopy();
            }
        }
    }
}
