/*
 * Processes pending organization invites when MediatR publishes UserKeyChainCreated. The handler
 * awaits the processor before it completes, and nothing from the notification or the cancellation
 * token is passed on.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray.Events;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.EventHandlers
{
    public class UserKeyChainCreatedHandler : INotificationHandler<UserKeyChainCreated>
    {
        private readonly IOrganizationInviteProcessor _organizationInviteProcessor;

        public UserKeyChainCreatedHandler(IOrganizationInviteProcessor organizationInviteProcessor)
        {
            _organizationInviteProcessor = organizationInviteProcessor;
        }

        public async Task Handle(UserKeyChainCreated notification, CancellationToken cancellationToken)
        {
            await _organizationInviteProcessor.ProcessPendingInvites().ConfigureAwait(false);
        }
    }
}
