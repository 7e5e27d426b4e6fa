/*
 * Runs the root-folder check whenever a MasterPasswordEntered notification is published through
 * MediatR. The handler awaits the check, so it finishes only after the check does; the
 * notification's contents and the cancellation token are not used.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Data.Tray.Events;
using EvriLix.Organization.Contracts;

namespace EvriLix.Organization.EventHandlers
{
    public class MasterPasswordEnteredHandler : INotificationHandler<MasterPasswordEntered>
    {
        private readonly IRootFolderGuard _rootFolderGuard;

        public MasterPasswordEnteredHandler(IRootFolderGuard rootFolderGuard)
        {
            _rootFolderGuard = rootFolderGuard;
        }

        public async Task Handle(MasterPasswordEntered notification, CancellationToken cancellationToken)
        {
            await _rootFolderGuard.EnsureRootFolderForOrganizationUser().ConfigureAwait(false);
        }
    }
}
