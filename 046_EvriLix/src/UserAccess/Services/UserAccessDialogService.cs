/*
 * Shows the read-only locker warning only when two conditions hold: the current user cannot edit,
 * add or delete files, and the user setting to warn before opening a read-only locker is on.
 * Nothing else in the service depends on state, so each call reads permissions and settings fresh.
 */
using EvriLix.Application.Abstract;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Contracts.Windows;
using EvriLix.Data.Client.Contracts;
using EvriLix.SystemBase.Utils;
using EvriLix.UserAccess.Interfaces;

namespace EvriLix.UserAccess.Services
{
    [AppScope(Scope.Application)]
    public class UserAccessDialogService : IUserAccessDialogService
    {
        private readonly ILockerDialogService _lockerDialogService;
        private readonly ILockerPermissionManager _lockerPermissionManager;
        private readonly IUserSettingsManager _userSettingsManager;

        public UserAccessDialogService(
            ILockerDialogService lockerDialogService,
            ILockerPermissionManager lockerPermissionManager,
            IUserSettingsManager userSettingsManager)
        {
            _lockerDialogService = lockerDialogService;
            _lockerPermissionManager = lockerPermissionManager;
            _userSettingsManager = userSettingsManager;
        }

        public void ShowFileReadOnlyNotification()
        {
            // If the user can edit, the method returns without reading the setting. If the user
            // cannot edit but the setting is off, it also returns. Only when the user cannot edit
            // and the setting is on is the warning shown.
            if (_lockerPermissionManager.CanEditAddDeleteFiles() || !_userSettingsManager.GetWarnBeforeOpeningReadonlyLocker())
            {
                return;
            }

            _lockerDialogService.ShowReadonlyWarning();
        }
    }
}
