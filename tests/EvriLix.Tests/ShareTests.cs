using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.Notifications;
using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Core.UserSession;
using EvriLix.Data.Enums;
using EvriLix.Data.Models;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Tray.Contracts;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Models.Vault.Keys;
using EvriLix.Share.Handlers;
using EvriLix.Core.Keys;
using MediatR;
using EvriLix.Logging.Interfaces;
using EvriLix.Share.Contracts;
using EvriLix.Share.Models;
using EvriLix.Share.Services;
using EvriLix.Share.Services.Grpc;
using Xunit;

namespace EvriLix.Tests;

/// <summary>
/// 031: the share e-mail validation that ShareModule registers for users outside an organization.
/// </summary>
public class ShareTests
{
    public class ShareApi : DispatchProxy
    {
        public Result<EmailsValidationResponse> Answer;
        public int Calls;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Calls++;
            return Task.FromResult(Answer);
        }
    }

    private static (B2CUserEmailValidator, ShareApi) Validator(User user, Result<EmailsValidationResponse> answer)
    {
        var currentUser = new CurrentUser(null);
        currentUser.OnUserUpdated(user);
        var api = DispatchProxy.Create<IShareApiClient, ShareApi>();
        ((ShareApi)(object)api).Answer = answer;
        return (new B2CUserEmailValidator(currentUser, api, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>()), (ShareApi)(object)api);
    }

    private static Dictionary<string, List<ShareValidation>> Map(params string[] emails)
    {
        var map = new Dictionary<string, List<ShareValidation>>();
        foreach (var email in emails)
        {
            map[email] = new List<ShareValidation>();
        }

        return map;
    }

    [Fact]
    public async Task Recipients_are_told_apart_as_users_business_users_and_people_to_invite()
    {
        var (validator, _) = Validator(new User(), Result.Ok(new EmailsValidationResponse
        {
            EmailsB2C = ["friend@mail.com"], EmailsB2B = ["worker@corp.com"], EmailsNonUsers = ["new@mail.com"],
            EmailsCalvoTraUsers = [], EmailsUsersNoKeyChain = ["nokeys@mail.com"],
        }));
        var map = Map("friend@mail.com", "worker@corp.com", "new@mail.com", "nokeys@mail.com");

        Assert.True((await validator.Validate(map)).Success);

        var friend = Assert.Single(map["friend@mail.com"]);
        Assert.Equal((ShareValidationType.B2CUser, ErrorType.None), (friend.Type, friend.ErrorType));
        var worker = Assert.Single(map["worker@corp.com"]);
        Assert.Equal((ShareValidationType.OtherOrganization, ErrorType.PopOver), (worker.Type, worker.ErrorType));
        Assert.Equal("This is a user from an organization.", worker.ErrorMessage);
        Assert.All(new[] { map["new@mail.com"][0], map["nokeys@mail.com"][0] }, v => Assert.Equal(ShareValidationType.NonExistingUser, v.Type));
        Assert.Equal("this person doesn't use EvriLix", map["new@mail.com"][0].ErrorMessage);
    }

    [Fact]
    public async Task Organization_users_are_left_to_the_organization_and_a_failed_lookup_fails()
    {
        var (forOrganization, api) = Validator(new User { OrganizationKey = new UserOrganizationKey() }, null);
        var map = Map("a@b.com");
        Assert.True((await forOrganization.Validate(map)).Success);
        Assert.Equal(0, api.Calls);
        Assert.Empty(map["a@b.com"]);

        var (failing, _) = Validator(new User(), Result.Fail<EmailsValidationResponse>("down"));
        Assert.False((await failing.Validate(map)).Success);
        Assert.Empty(map["a@b.com"]);
    }

    public class KeyValues : DispatchProxy
    {
        public bool? Agreed;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (targetMethod.Name == nameof(IApiKeyValueStorage.SetShareACopyTermsAndConditionsAgreed))
            {
                Agreed = true;
                return Task.FromResult(Result.Ok());
            }

            return Task.FromResult(Agreed);
        }
    }

    [Fact]
    public async Task Share_via_link_terms_count_as_not_agreed_until_the_user_agrees()
    {
        var storage = DispatchProxy.Create<IApiKeyValueStorage, KeyValues>();
        var status = new ShareStatusTrayGrpcService(null, null, null, new ShareTermsAndConditionsService(storage));

        var before = await status.GetShareViaLinkTermsAgreementStatus();
        Assert.True(before.Success);
        Assert.False(before.Value);

        Assert.True((await status.SetShareViaLinkTermsAgreementStatus()).Success);
        Assert.True((await status.GetShareViaLinkTermsAgreementStatus()).Value);
    }

    public class Calls : DispatchProxy
    {
        public List<(string, object[])> Made = new();
        public object Answer;

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            Made.Add((targetMethod.Name, args));
            return targetMethod.ReturnType == typeof(Task) ? Task.CompletedTask : Answer;
        }
    }

    [Fact]
    public async Task Share_invitations_from_the_vault_replace_the_saved_ones_and_keep_their_seen_state()
    {
        ShareNotificationData Invitation(Guid itemId, bool seen = false) =>
            new() { ItemId = itemId, ShareReceiver = "me@mail.com", Type = NotificationType.Invited, IsSeen = seen };
        Guid kept = Guid.NewGuid(), stale = Guid.NewGuid(), added = Guid.NewGuid();
        var savedKept = Invitation(kept, seen: true);
        var settings = DispatchProxy.Create<IUserSettingsManager, Calls>();
        ((Calls)(object)settings).Answer = new[] { savedKept, Invitation(stale) };
        var statuses = DispatchProxy.Create<ILockerShareStatusService, Calls>();
        var fromVault = new[] { Invitation(kept), Invitation(added) };
        ((Calls)(object)statuses).Answer = Task.FromResult(fromVault);
        var propagate = DispatchProxy.Create<INotificationPropagateGrpcService, Calls>();

        await new ShareInvitationsService(propagate, statuses, settings, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>()).StoreAndProcessInvitations();

        var made = ((Calls)(object)settings).Made;
        Assert.True(fromVault[0].IsSeen);
        Assert.Contains(made, c => c.Item1 == "UpdateShareNotification" && c.Item2[0] == savedKept && c.Item2[1] == fromVault[0]);
        Assert.Contains(made, c => c.Item1 == "AddShareNotification" && c.Item2[0] == fromVault[1]);
        var removed = ((Calls)(object)propagate).Made.Select(c => ((Guid)c.Item2[0], (NotificationType)c.Item2[1])).ToArray();
        Assert.Equal(new[] { (kept, NotificationType.PendingNewUser), (added, NotificationType.PendingNewUser), (stale, NotificationType.Invited) }, removed);
        Assert.Equal(3, made.Count(c => c.Item1 == "RemoveShareNotifications"));
    }

    [Fact]
    public async Task Joining_a_group_is_announced_and_so_are_the_group_lockers_that_become_accessible()
    {
        var group = Guid.NewGuid();
        var items = DispatchProxy.Create<IItemKeyService, Calls>();
        var mediator = DispatchProxy.Create<IMediator, Calls>();
        var handler = new LockerAccessGrantedHandler(items, null, null, mediator, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>(), null);
        NotificationType[] Published() => ((Calls)(object)mediator).Made.Select(c => ((ShareNotificationReceived)c.Item2[0]).ShareNotificationData)
            .Select(n => { Assert.Equal((group, ShareType.Group), (n.ItemId, n.ShareType)); return n.Type; }).ToArray();

        ((Calls)(object)items).Answer = Task.FromResult(new[] { new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = Guid.NewGuid() } } });
        await handler.Handle(new IdentityAddedToGroupEventReceived(group, "admin@corp.com", "Team", DateTime.UtcNow), default);
        Assert.Equal(new[] { NotificationType.GroupUserAdded }, Published());

        ((Calls)(object)mediator).Made.Clear();
        ((Calls)(object)items).Answer = Task.FromResult(new[] { new VaultSharableItem { ActiveItemKey = new VaultSharableItemKey { FolderId = group } } });
        await handler.Handle(new IdentityAddedToGroupEventReceived(group, "admin@corp.com", "Team", DateTime.UtcNow), default);
        Assert.Equal(new[] { NotificationType.GroupUserAdded, NotificationType.GrantedGroupAccess }, Published());
    }
}
