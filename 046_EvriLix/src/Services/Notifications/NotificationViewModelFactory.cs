/*
 * Chooses a notification view model type from the notification's type, narrowed for some types by
 * share type, locker name and item status. It then resolves that type from the Autofac container,
 * passing the notification in as a constructor argument. The factory itself is a singleton, but
 * each Create call resolves a new view model. Unsupported types throw, and the callers in this
 * document handle that differently.
 */
using System;
using Autofac;
using JetBrains.Annotations;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Services.Notifications.Contracts;
using EvriLix.ShareUI.ViewModels.Notifications;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Services.Notifications {
    [AppScope(Scope.Singleton, true, AppUsing.Service)]
    public class NotificationViewModelFactory : INotificationViewModelFactory {
        private readonly IComponentContext _componentContext;

        public NotificationViewModelFactory([NotNull] IComponentContext componentContext) {
            _componentContext = componentContext;
        }

        public INotificationViewModel Create([NotNull] ShareNotificationData notificationItem) {
            Type resolveType;

            // Guarded cases are tested top to bottom, so order decides the result. For
            // GroupAccessRemoved with ShareType Group and status Expired, the first case matches
            // and GroupShareRemovedNotificationViewModel is chosen.
            switch (notificationItem.Type) {
                case NotificationType.GroupAccessRemoved
                    when notificationItem.ShareType == ShareType.Group:
                    resolveType = typeof(GroupShareRemovedNotificationViewModel);
                    break;

                // Reached only for non-group shares. A blank or whitespace locker name, or an
                // Expired status, selects the expired view; otherwise the unguarded case below
                // applies.
                case NotificationType.GroupAccessRemoved
                    when string.IsNullOrWhiteSpace(notificationItem.LockerName) || notificationItem.ItemStatus == ItemShareStatus.Expired:
                    resolveType = typeof(UserAccessExpiredNotificationViewModel);
                    break;

                // Fallback for GroupAccessRemoved when neither guard above matched.
                case NotificationType.GroupAccessRemoved:
                    resolveType = typeof(ShareRemovedNotificationViewModel);
                    break;

                // Group shares get the group view; every other share type falls through to the
                // next case.
                case NotificationType.LockerSharedWithGroup
                    when notificationItem.ShareType == ShareType.Group:
                    resolveType = typeof(GroupShareReceivedNotificationViewModel);
                    break;

                case NotificationType.LockerSharedWithGroup:
                    resolveType = typeof(LockerSharedNotificationViewModel);
                    break;

                case NotificationType.LockerFirstTimeShared:
                    resolveType = typeof(InvitedFirstTimeNotificationViewModel);
                    break;

                case NotificationType.LockerShared:
                    resolveType = typeof(InvitedNotificationViewModel);
                    break;

                case NotificationType.OwnerRejectedLockerAccess:
                    resolveType = typeof(LockerRejectedNotificationViewModel);
                    break;

                case NotificationType.UserRemovedFromGroup:
                    resolveType = typeof(UserRemovedFromGroupNotificationViewModel);
                    break;

                case NotificationType.UserAddedToGroup:
                    resolveType = typeof(UserAddedToGroupNotificationViewModel);
                    break;

                case NotificationType.UserGroupAccessRemoved:
                    resolveType = typeof(UserGroupAccessRemovedNotificationViewModel);
                    break;

                case NotificationType.UserGroupAccessGranted:
                    resolveType = typeof(UserGroupAccessGrantedNotificationViewModel);
                    break;

                default:
                    // Any other NotificationType value throws here. PublishNotifications catches
                    // and logs this per item, but NotificationsListService.UpdateNotifications
                    // lets it propagate.
                    throw new ArgumentException("'Type' is not a valid argument. NotificationViewModelFactory doesn't have an implementation to create an object.");
            }

            // TypedParameter matches a constructor parameter by its type, ShareNotificationData,
            // so each chosen view model must accept one. The cast requires the resolved type to
            // implement INotificationViewModel.
            return (INotificationViewModel)_componentContext.Resolve(resolveType, new TypedParameter(typeof(ShareNotificationData), notificationItem));
        }
    }
}
