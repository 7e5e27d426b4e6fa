using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Languages;
using EvriLix.Data.Models.Organization;
using EvriLix.FileExplorer.Enums;
using EvriLix.Organization.Messages;
using EvriLix.OrganizationUI.Events;
using EvriLix.OrganizationUI.Interfaces;
using EvriLix.Shell.Messages;

namespace EvriLix.OrganizationUI.Services
{
    /// <summary>
    /// The app's side of IOrganizationRequestService, which the tray calls over gRPC: it shows the
    /// invitations screen and tells the UI about the organization's changes.
    /// </summary>
    public class OrganizationRequestService : IOrganizationRequestService
    {
        private readonly IEventAggregator _eventAggregator;
        private readonly IInstanceLoader _instanceLoader;

        public OrganizationRequestService(
            IEventAggregator eventAggregator,
            IInstanceLoader instanceLoader)
        {
            _eventAggregator = eventAggregator;
            _instanceLoader = instanceLoader;
        }

        public Task ShowOrganizationInvitesWindow(OrganizationInfo[] invites)
        {
            var viewModel = _instanceLoader.GetInstance<IOrganizationInviteViewModel>();
            return viewModel.Show(invites.ToList());
        }

        /// <summary>
        /// The title update is published before the success toast.
        /// </summary>
        public async Task HandleUserIncludedInOrganization(string organizationTitle)
        {
            await _eventAggregator.PublishOnUIThreadAsync(new OrganizationTitleUpdateMessage(organizationTitle));
            await _eventAggregator.PublishOnUIThreadAsync(new NotificationMessage(Strings.YouHaveBeenAddedToOrganization, ToastNotificationType.Success));
        }

        public Task HandleOrganizationInvitesProcessed()
        {
            return _eventAggregator.PublishOnUIThreadAsync(new OrganizationInvitesProcessed());
        }
    }
}
