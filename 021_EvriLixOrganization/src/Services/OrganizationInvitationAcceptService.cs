/*
 * Accepts an organization invite through the IPC service contract and then brings local state in
 * line with the new membership. The steps run in a fixed order: report the screen acceptance, post
 * the accept call with the key chain's identity id, refetch the user so the organization data is
 * stored, create the root folder, and finally publish UserIncludedInOrganizationMessage through
 * MediatR. Each step returns early with a failed Result, so later steps run only when earlier ones
 * succeeded, and any exception becomes a logged failure.
 */
using System;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Api.Contracts;
using EvriLix.Core.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Core.Topics.BusinessInvite;
using EvriLix.Data.Defaults;
using EvriLix.Data.Tray.Contracts.KeyChain;
using EvriLix.Data.Tray.Events;
using EvriLix.Logging.Interfaces;
using EvriLix.Organization.Contracts;
using EvriLix.Organization.Models;
using IOrganizationInvitationAcceptService = EvriLix.Core.Contracts.IOrganizationInvitationAcceptService;
using Melranex.Communication.Ipc.Annotations;

namespace EvriLix.Organization.Services
{
    public class OrganizationInvitationAcceptService : IGrpcService<IOrganizationInvitationAcceptService>, IOrganizationInvitationAcceptService
    {
        private readonly IMediator _mediator;
        private readonly IOrganizationApiClient _organizationApiClient;
        private readonly IUserOrganizationManager _userOrganizationManager;
        private readonly IItemKeyService _itemKeyService;
        private readonly IApiClient _apiClient;
        private readonly IKeyChainManager _keyChainManager;
        private readonly IBusinessInviteEventsService _businessInviteEventsService;
        private readonly IMelranexLogger _logger;

        public OrganizationInvitationAcceptService(
            IItemKeyService itemKeyService,
            IOrganizationApiClient organizationApiClient,
            IUserOrganizationManager userOrganizationManager,
            IApiClient apiClient,
            IKeyChainManager keyChainManager,
            IBusinessInviteEventsService businessInviteEventsService,
            IMediator mediator,
            IMelranexLogger logger)
        {
            _organizationApiClient = organizationApiClient;
            _userOrganizationManager = userOrganizationManager;
            _itemKeyService = itemKeyService;
            _apiClient = apiClient;
            _keyChainManager = keyChainManager;
            _businessInviteEventsService = businessInviteEventsService;
            _mediator = mediator;
            _logger = logger;
        }

        public async Task<Result> AcceptInvitation(Guid organizationUuid)
        {
            try
            {
                _businessInviteEventsService.InvitationScreenAccepted();
                // The identity id is read from the currently loaded key chain, so a key chain must
                // be available before accepting.
                var acceptInvite = new AcceptInvite { IdentityKeyId = _keyChainManager.KeyChain.Guid, OrganizationUuid = organizationUuid };
                var apiResult = await _organizationApiClient.AcceptInvitation(acceptInvite);
                if (!apiResult.Success)
                {
                    _businessInviteEventsService.InvitationAcceptanceFailed();
                    // The API's own failed result is returned so its error reaches the caller,
                    // unlike the later steps, which return a bare Result.Fail().
                    return apiResult;
                }
                _businessInviteEventsService.InvitationAcceptanceSuccess();

                // Refetch the user so the new organization membership reaches the local session
                // before the root folder is created and the message is published.
                var fetchUserResult = await UpdateUser();
                if (!fetchUserResult.Success)
                {
                    _logger.Error("Failed to update the user after organization invitation.");
                    return Result.Fail();
                }

                var createRootFolderResult = await _itemKeyService.CreateRootFolder();
                if (!createRootFolderResult.Success)
                {
                    _logger.Error("Failed to create root folder after organization invitation.");
                    return Result.Fail();
                }

                // Sent only after every earlier step succeeded, so handlers run with the user data
                // refreshed and the root folder created.
                await _mediator.Send(new UserIncludedInOrganizationMessage());
                return Result.Ok();
            }
            catch (Exception e)
            {
                // This also catches exceptions thrown after InvitationAcceptanceSuccess has fired,
                // in which case both the success and the failed events are raised.
                _businessInviteEventsService.InvitationAcceptanceFailed();
                _logger.Error("Failed to accept organization invite", e);
                return Result.Fail();
            }
        }

        /// <summary>
        /// Loads the user from the API and hands it to IUserOrganizationManager; a timeout
        /// cancellation or any other exception becomes a logged Result.Fail instead of propagating
        /// to AcceptInvitation.
        /// </summary>
        private async Task<Result> UpdateUser()
        {
            try
            {
                // The token cancels after Constants.TimeoutTime, and the using declaration
                // disposes the source when the method exits.
                using var cts = new System.Threading.CancellationTokenSource(Constants.TimeoutTime);
                var user = await _apiClient.GetUser(cts.Token);
                await _userOrganizationManager.SetUserOrganization(user);
                return Result.Ok();
            }
            catch (Exception e)
            {
                _logger.Error("Failed to set user data after organization invite accept", e);
                return Result.Fail();
            }
        }
    }
}
