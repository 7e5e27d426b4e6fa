/*
 * Passes the LockerLoadFailed notification on to the load-outcome gRPC service, which reports the
 * failure. The handler does no work of its own.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Core.Lockers;
using EvriLix.Data.Tray.Events.Lockers;
using EvriLix.SystemBase.Utils;

namespace EvriLix.SysTray.Lockers.EventHandlers
{
    [AppScope(Scope.Tray, true, AppUsing.Testing)]
    public class LockerLoadFailedHandler :
        INotificationHandler<LockerLoadFailed>
    {
        private readonly ILockerLoadOutcomeGrpcService _lockerLoadOutcomeGrpcService;

        public LockerLoadFailedHandler(ILockerLoadOutcomeGrpcService lockerLoadOutcomeGrpcService)
        {
            _lockerLoadOutcomeGrpcService = lockerLoadOutcomeGrpcService;
        }

        public Task Handle(
            LockerLoadFailed notification,
            CancellationToken cancellationToken
        )
        {
            _lockerLoadOutcomeGrpcService.HandleLockerLoadFailed();

            // The service call is synchronous, so an exception from it is thrown to the publisher
            // directly instead of being carried in the returned task.
            return Task.CompletedTask;
        }
    }
}
