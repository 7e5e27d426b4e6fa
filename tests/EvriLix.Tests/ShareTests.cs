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
using EvriLix.Share.Helpers;
using EvriLix.Share.Services.Grpc;
using EvriLix.Share.Services.NotificationProcessors;
using EvriLix.Cloud.Contracts;
using EvriLix.Core.Topics.LockerShare;
using EvriLix.Data;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Share.Models.ShareLockerViaLink;
using Melranex.SecureData;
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

    private static T Proxy<T>(object answer) where T : class
    {
        var proxy = DispatchProxy.Create<T, Calls>();
        ((Calls)(object)proxy).Answer = answer;
        return proxy;
    }

    private static List<(string, object[])> Made(object proxy) => ((Calls)proxy).Made;

    private static VaultSharableItem SharedLocker(Guid group) => new()
    {
        Id = Guid.NewGuid(),
        ItemKey = new VaultSharableItemKey { IdentityKeyId = Guid.NewGuid(), Email = "owner@mail.com", Status = ItemShareStatus.Accepted },
        Keys = new[]
        {
            new VaultSharableItemKey { IdentityKeyId = Guid.NewGuid(), Email = "friend@mail.com", Status = ItemShareStatus.Pending },
            new VaultSharableItemKey { IdentityKeyId = Guid.NewGuid(), FolderId = group, GroupTitle = "Team" },
            new VaultSharableItemKey { IdentityKeyId = Guid.NewGuid(), Email = "gone@mail.com", DeletedAt = DateTime.UtcNow },
            new VaultSharableItemKey { IdentityKeyId = Guid.NewGuid() },
        },
        PendingShares = new[] { new VaultPendingShare { Email = "new@mail.com" }, new VaultPendingShare { Email = "old@mail.com", DeletedAt = DateTime.UtcNow } },
    };

    [Fact]
    public async Task The_share_list_holds_the_live_keys_groups_and_invitations_and_the_active_key_tells_a_group_share()
    {
        var group = Guid.NewGuid();
        var locker = SharedLocker(group);
        var items = Proxy<IItemKeyService>(Task.FromResult(locker));
        var status = new LockerShareStatusService(items, null, null, new SharableItemDataConverter(items), null, null);

        var list = (await status.GetSharesList(locker.Id, "Taxes")).Value;

        Assert.Equal(new[] { ("owner@mail.com", ShareType.User, ItemShareStatus.Accepted), ("friend@mail.com", ShareType.User, ItemShareStatus.Pending),
            ("Team", ShareType.Group, ItemShareStatus.Accepted), ("new@mail.com", ShareType.NonExistingUser, ItemShareStatus.Pending) },
            list.Select(s => (s.ShareReceiver, s.Type, s.Status)));
        Assert.Equal(group, list[2].FolderId);

        Assert.Equal(ShareType.Undefined, await status.GetActiveItemKeyType(locker.Id));
        locker.ActiveItemKey = locker.Keys[1];
        Assert.Equal(ShareType.Group, await status.GetActiveItemKeyType(locker.Id));
        locker.ActiveItemKey = locker.Keys[0];
        Assert.Equal(ShareType.User, await status.GetActiveItemKeyType(locker.Id));
    }

    [Fact]
    public async Task A_removed_share_is_signed_and_names_a_group_by_its_folder_and_an_invitee_by_address()
    {
        var group = Guid.NewGuid();
        var locker = SharedLocker(group);
        var items = Proxy<IItemKeyService>(Task.FromResult(locker));
        var api = Proxy<IShareApiClient>(Task.FromResult(Result.Ok()));
        var keyPair = global::Sodium.PublicKeyAuth.GenerateKeyPair();
        var keyChain = new UnlockedKeyChain(Guid.NewGuid(), Guid.NewGuid(), keyPair.PublicKey, "", "");
        keyChain.SetSecret(SecureValue.Create(keyPair.PrivateKey));
        var service = new LockerShareProcessService(api, new SharableItemDataConverter(items), Proxy<IKeyChainLockService>(keyChain),
            Proxy<IKeyChainManager>(keyChain), items, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>());

        Assert.False((await service.RemoveUserShare(locker.Id, "gone@mail.com")).Success);
        Assert.False((await service.RemoveGroupShare(locker.Id, Guid.NewGuid())).Success);
        Assert.Empty(Made(api));

        Assert.True((await service.RemoveGroupShare(locker.Id, group)).Success);
        Assert.True((await service.RemoveUserShare(locker.Id, "NEW@mail.com")).Success);
        Assert.True((await service.RemoveUserShare(locker.Id, "friend@mail.com")).Success);

        var removals = Made(api).Select(c => (Timestamp: (string)c.Item2[0], Request: ((VaultItemRemoveShare[])c.Item2[1]).Single())).ToArray();
        Assert.All(removals, r => Assert.True(global::Sodium.PublicKeyAuth.VerifyDetached(r.Request.ActionSignature,
            System.Text.Encoding.UTF8.GetBytes($"{r.Timestamp}remove{locker.Id}"), keyPair.PublicKey)));
        Assert.All(removals, r => Assert.Equal((locker.Id, keyChain.Guid), (r.Request.ItemId, r.Request.IdentityKeyId)));
        Assert.Equal((locker.Keys[1].IdentityKeyId, (Guid?)group), (removals[0].Request.Keys.Single().IdentityKeyId, removals[0].Request.Keys.Single().FolderId));
        Assert.Equal("new@mail.com", removals[1].Request.Pending.Single().Email);
        Assert.Equal(locker.Keys[0].IdentityKeyId, removals[2].Request.Keys.Single().IdentityKeyId);
    }

    [Fact]
    public async Task A_file_link_is_announced_and_fetched_again_until_it_is_revoked()
    {
        var fileId = Guid.NewGuid();
        var link = new ShareFileViaLinkData { Url = "https://share/f", SecurityCode = "123456", ExpiresOn = DateTime.UtcNow.AddDays(14), TemporaryUserId = Guid.NewGuid() };
        var broadcaster = Proxy<IClientGrpcShareEventsBroadcaster>(null);
        var api = Proxy<IShareApiClient>(null);
        var service = new ShareFileViaLinkService(Proxy<INLCoreShareFileViaLinkService>(Task.FromResult(new RalveRiaShareFileViaLinkResult { ShareFileViaLinkData = link })),
            broadcaster, Proxy<IShareFileViaLinkEventsService>(null), api, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>());

        Assert.False((await service.TryFetchGeneratedLink(Guid.Empty, fileId)).Success);
        Assert.Same(link, (await service.ShareFileViaLink(Guid.Empty, fileId)).Value);
        Assert.Equal(new object[] { fileId, link }, Made(broadcaster).Single().Item2);
        Assert.Same(link, (await service.TryFetchGeneratedLink(Guid.Empty, fileId)).Value);

        Assert.False((await service.InvalidateFileShareUrl(Guid.Empty)).Success);
        Assert.Empty(Made(api));
        Assert.True((await service.InvalidateFileShareUrl(link.TemporaryUserId)).Success);
        Assert.Equal(link.TemporaryUserId, ((DeleteTemporaryUserRequest)Made(api).Single().Item2[0]).TemporaryUserId);
        Assert.False((await service.TryFetchGeneratedLink(Guid.Empty, fileId)).Success);
    }

    [Fact]
    public async Task A_removed_share_notification_is_stored_once_and_tells_whether_the_locker_is_still_accessible()
    {
        var stored = new List<ShareNotificationData>();
        var settings = Proxy<IUserSettingsManager>(stored);
        var publisher = Proxy<INotificationsPublisher>(null);
        var notification = new ShareNotificationData { ItemId = Guid.NewGuid(), ShareReceiver = "", Type = NotificationType.RemovedShare };
        var service = new ShareNotificationsService(settings, publisher, DispatchProxy.Create<IMelranexLogger, JobsTests.Recorder>());

        await service.Handle(new ShareNotificationReceived(notification), default);
        stored.Add(notification);
        await service.Handle(new ShareNotificationReceived(notification), default);
        Assert.Single(Made(settings), c => c.Item1 == "AddShareNotification");
        Assert.Equal(2, Made(publisher).Count);

        var locker = new Locker(notification.ItemId, LockerType.Cloud, @"C:\Lockers\Taxes", DateTime.Now, 1, 3, default(AclEnum));
        var removed = new RemovedAccessNotificationProcessor(Proxy<ITrayLockerManager>(locker));
        Assert.True(removed.ShouldProcess(notification));
        Assert.False(removed.ShouldProcess(new ShareNotificationData { Type = NotificationType.RemovedGroupAccess }));
        var processed = await removed.Process(notification);
        Assert.Equal((true, "Taxes"), (processed.IsItemAccessible, processed.LockerName));
        Assert.False((await new RemovedAccessNotificationProcessor(Proxy<ITrayLockerManager>(null)).Process(notification)).IsItemAccessible);
    }
}
