/*
 * Makes sure a user who holds an organization key has a root folder. If none is found, it creates
 * one and then reports to the organization request service, by organization title, that the user
 * was included.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Keys;
using EvriLix.Core.UserSession;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.Services
{
    public class RootFolderGuard : IRootFolderGuard
    {
        private readonly ICurrentUser _currentUser;
        private readonly IItemKeyService _itemKeyService;
        private readonly IOrganizationRequestService _organizationRequestService;

        public RootFolderGuard(ICurrentUser currentUser,
                               IItemKeyService itemKeyService,
                               IOrganizationRequestService organizationInvitesGrpcService)
        {
            _currentUser = currentUser;
            _itemKeyService = itemKeyService;
            _organizationRequestService = organizationInvitesGrpcService;
        }

        public async Task EnsureRootFolderForOrganizationUser()
        {
            // Short-circuiting means the root folder lookup only runs when an organization key
            // exists, and an existing folder ends the check.
            if (_currentUser.User.OrganizationKey is null || await _itemKeyService.GetRootFolder() is not null)
            {
                return;
            }
            
            // The CreateRootFolder result is not inspected, so the notification below is sent
            // either way; it reads OrganizationUser and its Organization without null checks.
            await _itemKeyService.CreateRootFolder();
            await _organizationRequestService.HandleUserIncludedInOrganization(_currentUser.User.OrganizationUser.Organization.Title);
        }
    }
}
