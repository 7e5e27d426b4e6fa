using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Core.UserSession;
using EvriLix.Data.Client.Contracts;
using EvriLix.Data.Config;
using EvriLix.Data.Enums;
using EvriLix.Data.Lockers;
using EvriLix.ShareUI.Abstract.ViewModels;

namespace EvriLix.ShareUI.ViewModels;

/// <summary>
/// A share list row for one person: a receiver with an account by identity key, an invitee without
/// one by address. A role change goes to the tray; the row shows the new role once it is made.
/// </summary>
public class EmailListItemViewModel : ShareListItemViewModel
{
    private readonly ILockerPermissionsGrpcService _lockerPermissionsGrpcService;
    private readonly ILockerShareEventsService _lockerShareEventsService;

    public EmailListItemViewModel(ILockerAccessService lockerAccessService, ILockerShareEventsService lockerShareEventsService, ICurrentUser currentUser,
        ILockerAllowedActionService lockerAllowedActionService, IEventAggregator eventAggregator, ILockerPermissionsGrpcService lockerPermissionsGrpcService,
        Locker locker, SharableItemData shareData, bool isRoleChangeEnabled)
        : base(lockerAccessService, lockerShareEventsService, currentUser, lockerAllowedActionService, eventAggregator, locker, shareData, isRoleChangeEnabled)
    {
        _lockerPermissionsGrpcService = lockerPermissionsGrpcService;
        _lockerShareEventsService = lockerShareEventsService;
        UpdateReceiverDescription();
    }

    protected override async Task ChangeRoleInternal(AclEnum role)
    {
        var result = ShareData.Type == ShareType.NonExistingUser
            ? await _lockerPermissionsGrpcService.ChangePendingEmailItemPermissions(Locker.LockerId, ShareData.ShareReceiver, role)
            : await _lockerPermissionsGrpcService.ChangeEmailItemPermissions(Locker.LockerId, ShareData.IdentityKeyId, role);

        if (!result.Success)
        {
            await _lockerShareEventsService.PermissionChangeFail();
            return;
        }

        await _lockerShareEventsService.PermissionChangeSuccess();
        ShareData.Acls = new[] { role };
        CurrentSharePermission = ConvertToSharePermission(role);
        UpdateReceiverDescription();
    }
}
