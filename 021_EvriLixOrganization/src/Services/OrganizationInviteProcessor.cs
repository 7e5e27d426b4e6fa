/*
 * Decides what happens to pending organization invites. Users already in an organization are
 * skipped; a missing or empty invite list is reported as processed; otherwise the invites window
 * is shown with each inviting organization's title and UUID.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Extensions;
using EvriLix.Core.UserSession;
using EvriLix.Data.Models.Organization;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.Services
{
    public class OrganizationInviteProcessor : IOrganizationInviteProcessor
    {
        private readonly ICurrentUser _currentUser;
        private readonly IOrganizationRequestService _organizationRequestService;

        public OrganizationInviteProcessor(
            ICurrentUser currentUser,
            IOrganizationRequestService organizationRequestService)
        {
            _currentUser = currentUser;
            _organizationRequestService = organizationRequestService;
        }

        public Task ProcessPendingInvites()
        {
            if (_currentUser?.User?.OrganizationUser is not null)
            {
                return Task.CompletedTask;
            }

            var pendingInvites = _currentUser.User.OrganizationInvites;

            // A null list and a zero-length array are treated alike, so both lead to
            // HandleOrganizationInvitesProcessed.
            if (pendingInvites is null || pendingInvites.Length == 0)
            {
                return _organizationRequestService.HandleOrganizationInvitesProcessed();
            }

            // Only each invite's organization title and UUID are passed on, packed into
            // OrganizationInfo values.
            return _organizationRequestService.ShowOrganizationInvitesWindow(pendingInvites.SelectToArray(x => new OrganizationInfo(x.Organization.Title, x.Organization.UUID)));
        }
    }
}
