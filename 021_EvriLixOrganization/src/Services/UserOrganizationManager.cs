/*
 * Partial class that takes the concrete CurrentUser rather than ICurrentUser, together with a
 * communication service and a MediatR mediator, for its members; the accept service calls its
 * SetUserOrganization through IUserOrganizationManager.
 */
using MediatR;
using EvriLix.Core.Communication;
using EvriLix.Core.UserSession;

namespace EvriLix.Organization.Services
{
    public partial class UserOrganizationManager : IUserOrganizationManager
    {
        /// <summary>
        /// This is the concrete CurrentUser type, not the ICurrentUser interface that the other
        /// services here depend on.
        /// </summary>
        private readonly CurrentUser _currentUser;
        private readonly ICommunicationService _communicationService;
        private readonly IMediator _mediator;

        public UserOrganizationManager(CurrentUser currentUser, ICommunicationService communicationService, IMediator mediator)
        {
            _currentUser = currentUser;
            _communicationService = communicationService;
            _mediator = mediator;
        }
    }
}
