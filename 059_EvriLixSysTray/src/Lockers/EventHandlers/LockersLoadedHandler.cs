/*
 * Passes the LockersLoaded notification on to the load-outcome gRPC service, which reports that
 * loading succeeded. The handler does no work of its own.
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
    public class LockersLoadedHandler :
        INotificationHandler<LockersLoaded>
    {
        private readonly ILockerLoadOutcomeGrpcService _lockerLoadOutcomeGrpcService;

        public LockersLoadedHandler(ILockerLoadOutcomeGrpcService lockerLoadOutcomeGrpcService)
        {
            _lockerLoadOutcomeGrpcService = lockerLoadOutcomeGrpcService;
        }

        public Task Handle(
            LockersLoaded notification,
            CancellationToken cancellationToken
        )
        {
            _lockerLoadOutcomeGrpcService.HandleLockerLoadSucceeded();

            // The service call is synchronous, so an exception from it is thrown to the publisher
            // directly instead of being carried in the returned task.
            return Task.CompletedTask;
        }
    }
}
