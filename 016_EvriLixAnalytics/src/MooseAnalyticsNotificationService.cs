/*
 * Handles MediatR's user-authenticated notification by setting the moose device context, so the
 * context is set once a user has authenticated.
 */
using MediatR;
using EvriLix.Analytics.Interfaces.MooseContext.Device;
using EvriLix.Data.Tray.MediatorMessages;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.Analytics
{
    public class MooseAnalyticsNotificationService : INotificationHandler<UserAuthenticatedMessage>
    {
        private readonly IMooseDeviceContextSetter _mooseDeviceContextSetter;

        public MooseAnalyticsNotificationService(IMooseDeviceContextSetter mooseDeviceContextSetter)
        {
            _mooseDeviceContextSetter = mooseDeviceContextSetter;
        }

        public Task Handle(UserAuthenticatedMessage notification, CancellationToken cancellationToken)
        {
            // The work runs synchronously, and an already completed task is returned.
            _mooseDeviceContextSetter.SetDeviceContext();

            return Task.CompletedTask;
        }
    }
}
