/*
 * Declines one or more organization invites in a single API call, reports the outcome through the
 * business invite events, and on success clears the current user's cached invite list. With that
 * list cleared, a later OrganizationInviteProcessor.ProcessPendingInvites finds no invites and
 * takes the processed path.
 */
using System.Threading.Tasks;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Topics.BusinessInvite;
using EvriLix.Core.UserSession;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;
using IOrganizationInvitationDeclineService = EvriLix.Core.Contracts.IOrganizationInvitationDeclineService;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Organization.Services
{
    public class OrganizationInvitationDeclineService : IGrpcService<IOrganizationInvitationDeclineService>, IOrganizationInvitationDeclineService
    {
        private readonly IOrganizationApiClient _apiClient;
        private readonly IBusinessInviteEventsService _businessInviteEventsService;
        private readonly ICurrentUser _currentUser;


        public OrganizationInvitationDeclineService(IOrganizationApiClient apiClient, IBusinessInviteEventsService businessInviteEventsService, ICurrentUser currentUser)
        {
            _apiClient = apiClient;
            _businessInviteEventsService = businessInviteEventsService;
            _currentUser = currentUser;
        }

        public async Task<Result> DeclineInvitations(System.Guid[] organizationUuids)
        {
            // The whole array goes into one request; a null or empty array is passed on unchanged,
            // since nothing checks it here.
            var acceptInvite = new DeclineInvite { OrganizationUuids = organizationUuids };
            var apiResult = await _apiClient.DeclineInvitation(acceptInvite);

            if (!apiResult.Success)
            {
                _businessInviteEventsService.InvitationDeclineFailed();
                return apiResult;
            }
            
            // All cached invites are dropped, not only the declined ones, so declining part of the
            // list still leaves the user with none locally.
            _currentUser.User.OrganizationInvites = null;
            _businessInviteEventsService.InvitationDeclineScreenAccept();
            
            return Result.Ok();
        }
    }
}
