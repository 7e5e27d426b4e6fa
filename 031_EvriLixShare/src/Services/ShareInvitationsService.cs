/*
 * Keeps the locally saved "Invited" share notifications in step with the pending invitations read
 * from lockers. The steps run in order: fetch the current invitations, read the saved Invited
 * entries, delete entries that no longer apply, then update matching entries or add new ones.
 * Deletion removes each notification both from user settings and through the propagation service.
 * Any exception is logged and not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;

namespace EvriLix.Share.Services
{
    public class ShareInvitationsService : IShareInvitationsService
    {
        private readonly INotificationPropagateGrpcService _notificationPropagateGrpcService;
        private readonly ILockerShareStatusService _lockerShareStatusService;
        private readonly IUserSettingsManager _userSettingsManager;
        private readonly IMelranexLogger _logger;

        public ShareInvitationsService(INotificationPropagateGrpcService notificationPropagateGrpcService, ILockerShareStatusService lockerShareStatusService, IUserSettingsManager userSettingsManager, IMelranexLogger logger)
        {
            _notificationPropagateGrpcService = notificationPropagateGrpcService;
            _lockerShareStatusService = lockerShareStatusService;
            _userSettingsManager = userSettingsManager;
            _logger = logger;
        }

        public async Task StoreAndProcessInvitations()
        {
            try
            {
                var apiShareInvitations = await _lockerShareStatusService.GetShareInvitations();
                // Only Invited entries are compared here; PendingNewUser entries are removed
                // separately during the delete step.
                var savedShareInvitations = _userSettingsManager.GetShareNotifications().Where(n => n.Type == NotificationType.Invited).ToArray();

                await DeleteInvalidSavedNotifications(savedShareInvitations, apiShareInvitations);
                SaveShareInvitations(savedShareInvitations, apiShareInvitations);
            }
            catch (Exception e)
            {
                _logger.Error("Failed to add share invitations notifications to user settings:", e);
            }
        }

        private void SaveShareInvitations(ShareNotificationData[] savedInvitations, ShareNotificationData[] apiInvitations)
        {
            foreach (var apiInvitation in apiInvitations)
            {
                // Matching relies on ShareNotificationData.Equals. IsSeen is copied from the saved
                // entry so that re-syncing keeps a notification's read state.
                var matchedInvitation = savedInvitations.FirstOrDefault(i => apiInvitation.Equals(i));
                if (matchedInvitation is not null)
                {
                    apiInvitation.IsSeen = matchedInvitation.IsSeen;
                    _userSettingsManager.UpdateShareNotification(matchedInvitation, apiInvitation);
                    continue;
                }

                _userSettingsManager.AddShareNotification(apiInvitation);
            }
        }

        private async Task DeleteInvalidSavedNotifications(ShareNotificationData[] savedInvitations, ShareNotificationData[] apiInvitations)
        {
            // Except uses the same equality, so a saved invitation with no equal entry from the
            // API is treated as stale.
            var invalidInvitations = savedInvitations.Except(apiInvitations);

            // For every item with a current invitation, PendingNewUser notifications are removed;
            // stale Invited entries are removed afterwards.
            await Task.WhenAll(apiInvitations.Select(i => DeleteNotifications(i.ItemId, NotificationType.PendingNewUser)));
            await Task.WhenAll(invalidInvitations.Select(i => DeleteNotifications(i.ItemId, NotificationType.Invited)));
        }

        private async Task DeleteNotifications(Guid itemId, NotificationType type)
        {
            try
            {
                // Local removal runs first; if it throws, the remote removal is skipped. Each
                // item's failure is logged on its own, so the other deletions still run.
                _userSettingsManager.RemoveShareNotifications(itemId, type);
                await _notificationPropagateGrpcService.RemoveNotificationsByType(itemId, type);
            }
            catch (Exception e)
            {
                _logger.Error($"Failed to delete irrelevant share invitation notification for locker {itemId}", e);
            }
        }
    }
}
