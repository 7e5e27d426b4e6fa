using System.Threading.Tasks;
using Caliburn.Micro;
using EvriLix.Core.Contracts;
using EvriLix.Data.Client.Messages;
using EvriLix.Data.Models.Organization;

namespace EvriLix.OrganizationUI.Services
{
    /// <summary>
    /// The app's side of IClientGrpcOrganizationEventsBroadcaster, which the tray's
    /// OrganizationGroupsManager calls: the organization's changed groups are handed to the views as
    /// an event-aggregator message.
    /// </summary>
    public class ClientGrpcOrganizationEventsBroadcaster : IClientGrpcOrganizationEventsBroadcaster
    {
        private readonly IEventAggregator _eventAggregator;

        public ClientGrpcOrganizationEventsBroadcaster(IEventAggregator eventAggregator)
        {
            _eventAggregator = eventAggregator;
        }

        public Task NotifyOrganizationGroupsChanged(OrganizationGroup[] organizationGroups) =>
            _eventAggregator.PublishOnUIThreadAsync(new OrganizationGroupsChangedMessage(organizationGroups));
    }
}
