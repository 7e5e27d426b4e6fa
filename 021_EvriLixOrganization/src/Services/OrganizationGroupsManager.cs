/*
 * Keeps in memory the organization groups that the current user's keychain is an active member of,
 * and pushes changes to the client. FetchUserGroups rebuilds the cache from the organization API.
 * "Identity added" and "group updated" notifications trigger a full refetch and then a push, while
 * "identity removed" and "group deleted" drop the group locally and push. Unauthentication clears
 * the cache without pushing. Readers get array copies through UserGroups or the projected
 * OrganizationGroup form through GetModifiedGroups. The list is shared mutable state touched by
 * handlers and readers without locking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Organization;
using EvriLix.Data.Models.Vault;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Contracts.Organizations;
using EvriLix.Data.Tray.Events;
using EvriLix.Data.Tray.Events.LockersShare;
using EvriLix.Data.Tray.Events.NotificationCenter;
using EvriLix.Data.Tray.Models;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;
using OrganizationGroup = EvriLix.Data.Models.Organization.OrganizationGroup;

namespace EvriLix.Organization.Services
{
    public class OrganizationGroupsManager : IOrganizationGroupsManager,
        INotificationHandler<IdentityAddedToGroupEventReceived>,
        INotificationHandler<IdentityRemovedFromGroupEventReceived>,
        INotificationHandler<GroupItemUpdated>,
        INotificationHandler<GroupItemDeleted>,
        INotificationHandler<UserUnauthenticatedMessage>
    {
        private readonly IOrganizationApiClient _organizationApiClient;
        private readonly IClientGrpcOrganizationEventsBroadcaster _clientGrpcOrganizationEventsBroadcaster;
        private readonly IFeatureToggleService _featureToggleService;
        private readonly IKeyChainManager _keyChainManager;
        private readonly ICurrentUser _currentUser;
        private readonly IMelranexLogger _logger;

        /// <summary>
        /// Its contents are replaced only after a successful fetch. The list is empty before the
        /// first fetch and after the user is unauthenticated.
        /// </summary>
        private List<VaultGroupItem> _userGroups = new();

        public OrganizationGroupsManager(IOrganizationApiClient organizationApiClient,
                                         IClientGrpcOrganizationEventsBroadcaster clientGrpcOrganizationEventsBroadcaster,
                                         IFeatureToggleService featureToggleService,
                                         IKeyChainManager keyChainManager,
                                         ICurrentUser currentUser,
                                         IMelranexLogger logger)
        {
            _organizationApiClient = organizationApiClient;
            _clientGrpcOrganizationEventsBroadcaster = clientGrpcOrganizationEventsBroadcaster;
            _featureToggleService = featureToggleService;
            _keyChainManager = keyChainManager;
            _currentUser = currentUser;
            _logger = logger;
        }

        /// <summary>
        /// ToArray returns a snapshot, so callers cannot change the cache through it.
        /// </summary>
        public VaultGroupItem[] UserGroups => _userGroups.ToArray();

        /// <summary>
        /// MembersCount counts only keys without DeletedAt. Example: a group with three keys, one
        /// of them deleted, reports 2.
        /// </summary>
        public OrganizationGroup[] GetModifiedGroups() => _userGroups.Select(g => new OrganizationGroup
        {
            Uuid = g.Id,
            Name = g.ItemDetails.Title,
            MembersCount = GetGroupActiveMembersCount(g)
        }).ToArray();

        /// <summary>
        /// When the user has no organization key or the groups feature is off, this returns Ok and
        /// leaves the cache as it was. Any exception is logged and turned into a failed Result.
        /// </summary>
        public async Task<Result> FetchUserGroups()
        {
            try
            {
                if (_currentUser.User.OrganizationKey == null)
                {
                    return Result.Ok();
                }

                if (!await _featureToggleService.IsShareForGroupsEnabled())
                {
                    return Result.Ok();
                }

                // The keychain's Guid is the identity key that group membership is matched
                // against.
                UserKeyChain keyChain = _keyChainManager.KeyChain;
                if (keyChain == null)
                {
                    _logger.Error("Failed retrieving organization groups - couldn't get user's keychain.");
                    return Result.Fail("");
                }

                var identityModel = new OrganizationGroupsRequest
                {
                    IdentityKeyIds = new[]
                    {
                        keyChain.Guid
                    }
                };

                Result<OrganizationGroupsResponse> result = await _organizationApiClient.GetOrganizationGroups(identityModel);
                if (!result.Success)
                {
                    _logger.Error("Failed retrieving organization groups");
                    return Result.Fail("");
                }

                // A group counts as the user's when at least one of its keys is not deleted and
                // has IdentityKeyId equal to the keychain Guid. A group where that key is deleted
                // is excluded.
                IEnumerable<VaultGroupItem> userGroupsList = result.Value.Groups
                    .Where(g => g.Keys.Any(k => !k.DeletedAt.HasValue && k.IdentityKeyId == keyChain.Guid));
                
                // The Where query is deferred and runs during AddRange. It reads only the
                // response, not _userGroups, so clearing first is harmless. Because clearing
                // happens only after the API call succeeds, a failed fetch keeps the previous
                // list.
                _userGroups.Clear();
                _userGroups.AddRange(userGroupsList);

                return Result.Ok();
            }
            catch (Exception ex)
            {
                _logger.Error("Failed retrieving organization groups", ex);
                return Result.Fail("");
            }
        }

        private Task PublishGroupsToClient()
        {
            return _clientGrpcOrganizationEventsBroadcaster.NotifyOrganizationGroupsChanged(GetModifiedGroups());
        }

        /// <summary>
        /// Deletion and removal update the cache locally from the group id, with no API call.
        /// </summary>
        public Task Handle(GroupItemDeleted notification, CancellationToken cancellationToken)
        {
            return RemoveGroup(notification.GroupId);
        }

        public Task Handle(IdentityRemovedFromGroupEventReceived notification, CancellationToken cancellationToken)
        {
            return RemoveGroup(notification.GroupId);
        }

        /// <summary>
        /// Additions and updates refetch everything, because the notification alone does not
        /// provide the new group contents used here.
        /// </summary>
        public Task Handle(IdentityAddedToGroupEventReceived notification, CancellationToken cancellationToken)
        {
            return UpdateGroupsAfterNotification();
        }

        public Task Handle(GroupItemUpdated notification, CancellationToken cancellationToken)
        {
            return UpdateGroupsAfterNotification();
        }
        
        /// <summary>
        /// The cache is cleared silently; the client is not notified.
        /// </summary>
        public Task Handle(UserUnauthenticatedMessage notification, CancellationToken cancellationToken)
        {
            _userGroups.Clear();
            return Task.CompletedTask;
        }

        /// <summary>
        /// The push happens only when the fetch returns Ok. That includes the cases where the fetch
        /// was skipped (no organization key or feature off), in which case the unchanged cache is
        /// published.
        /// </summary>
        private async Task UpdateGroupsAfterNotification()
        {
            Result result = await FetchUserGroups();
            if (!result.Success)
            {
                return;
            }

            await PublishGroupsToClient();
        }

        /// <summary>
        /// RemoveAll drops every entry with that id. If the id is absent, nothing is removed but
        /// the list is still published.
        /// </summary>
        private async Task RemoveGroup(Guid groupId)
        {
            _userGroups.RemoveAll(g => g.Id == groupId);
            await PublishGroupsToClient();
        }

        private int GetGroupActiveMembersCount(VaultGroupItem group) => group.Keys.Count(item => item.DeletedAt == null);
    }
}
