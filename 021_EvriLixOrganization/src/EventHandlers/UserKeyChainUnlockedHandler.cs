/*
 * Reacts to UserKeyChainUnlocked by choosing between two paths. If onboarding is recorded as
 * passed or at least one Locker item exists, the session control gRPC service is told the unlock
 * succeeded. Otherwise pending organization invites are processed instead. A failed locker check
 * counts as no lockers, so an error there leads to invite processing rather than an unlock notice.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Keys;
using EvriLix.Data.Contracts.Auth;
using EvriLix.Data.Enums;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.EventHandlers
{
    public class UserKeyChainUnlockedHandler : INotificationHandler<UserKeyChainUnlocked>
    {
        private readonly IItemKeyService _itemKeyService;
        private readonly IOrganizationInviteProcessor _organizationInviteProcessor;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly ISessionControlGrpcService _sessionControlGrpcService;
        private readonly IMelranexLogger _logger;

        public UserKeyChainUnlockedHandler(IItemKeyService itemKeyService,
            IOrganizationInviteProcessor organizationInviteProcessor,
            IUserSettingsManager userSettingsManager,
            ISessionControlGrpcService sessionControlGrpcService,
            IMelranexLogger logger)
        {
            _itemKeyService = itemKeyService;
            _organizationInviteProcessor = organizationInviteProcessor;
            _userSettingsManager = userSettingsManager;
            _sessionControlGrpcService = sessionControlGrpcService;
            _logger = logger;
        }

        public async Task Handle(UserKeyChainUnlocked notification, CancellationToken cancellationToken)
        {
            // The || short-circuits, so the locker query runs only when onboarding has not been
            // passed. For example, a fresh user with no lockers goes to invite processing.
            var anyCloudLockersExist = _userSettingsManager.GetIsOnboardingPassed() || await AnyCloudLockersExist().ConfigureAwait(false);
            if (anyCloudLockersExist)
            {
                await _sessionControlGrpcService.NotifySuccessfulAppUnlock().ConfigureAwait(false);
            }
            else
            {
                await _organizationInviteProcessor.ProcessPendingInvites().ConfigureAwait(false);
            }
        }

        private async Task<bool> AnyCloudLockersExist()
        {
            try
            {
                // Asks only whether any item of type Locker exists, not how many.
                return await _itemKeyService.ItemsOfTypeExist(ItemType.Locker).ConfigureAwait(false);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to check cloud lockers:", e);
                return false;
            }
        }
    }
}
