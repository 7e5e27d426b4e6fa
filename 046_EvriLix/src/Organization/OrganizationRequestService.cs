/*
 * Routes an incoming proxy message by casting its numeric MessageType to the app enum and acting
 * on two cases. An invite request has its JSON content deserialized and its invitations passed to
 * an invite view model from the instance loader. An organization-updated message publishes a title
 * update and then a success toast on the UI thread. Every other type is ignored, and each call
 * returns an empty JsonResponse whatever the type.
 */
using System.Linq;
using System.Threading.Tasks;
using Caliburn.Micro;
using Newtonsoft.Json;
using EvriLix.Core.Communication;
using EvriLix.Core.Communication.Enums;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Contracts;
using EvriLix.Data.Languages;
using EvriLix.FileExplorer.Enums;
using EvriLix.Organization.Messages;
using EvriLix.Organization.ViewModels;
using EvriLix.SystemBase.Utils;
using EvriLix.Shell.Messages;

namespace EvriLix.Organization
{
    [AppScope(Scope.Application, true, AppUsing.EndUserApplication)]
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

        public async Task<JsonResponse> Process(ProxyMessage message)
        {
            // Numbers that match neither case fall through the switch without any effect.
            switch ((AppMessageTypeEnum)message.MessageType)
            {
                case AppMessageTypeEnum.OrganizationInviteRequest:
                    await ProcessInvite(message);
                    break;
                case AppMessageTypeEnum.OrganizationUpdatedInfo:
                    // The raw message content goes out as the new title without parsing, and only
                    // after that is the success toast published.
                    await _eventAggregator.PublishOnUIThreadAsync(new OrganizationTitleUpdateMessage(message.Content));
                    await _eventAggregator.PublishOnUIThreadAsync(new NotificationMessage(Strings.YouHaveBeenAddedToOrganization, ToastNotificationType.Success));
                    break;
            }

            return new JsonResponse();
        }

        private async Task ProcessInvite(ProxyMessage message)
        {
            var viewModel = _instanceLoader.GetInstance<OrganizationInviteViewModel>(typeof(OrganizationInviteViewModel));
            // Content must be JSON with an Invitations collection, which is copied to a list
            // before the view model shows it.
            var organizationInviteRequest = JsonConvert.DeserializeObject<OrganizationInviteRequest>(message.Content);
            await viewModel.Show(organizationInviteRequest.Invitations.ToList());
        }
    }
}
