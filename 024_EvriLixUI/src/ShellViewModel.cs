/*
 * Top-level view model for the window content that swaps between two container view models in
 * response to MediatR notifications. It starts on the unauthenticated container and moves to the
 * unlocked container when a key pair is unlocked or created. It returns to the unauthenticated
 * container only for the four application states listed in the state handler; any other state
 * leaves the content unchanged. The generated WindowContentViewModel property raises change
 * notification, so a view bound to it switches on its own.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.UI
{
    public partial class ShellViewModel : BaseViewModel,
        INotificationHandler<UserKeyPairUnlockedMessage>,
        INotificationHandler<ApplicationStateChanged>,
        INotificationHandler<UserKeyPairCreatedMessage>,
        IMainDataContext
    {
        private readonly UnauthenticatedContainerViewModel _unauthenticatedContainerViewModel;

        private readonly UnlockedContainerViewModel _activityContainerVm;

        /// <summary>
        /// The toolkit generates the public WindowContentViewModel property from this field. Always
        /// assign the property, not the field, or bound views won't be notified.
        /// </summary>
        [ObservableProperty]
        private BaseViewModel _windowContentViewModel;

        public ShellViewModel(UnauthenticatedContainerViewModel unauthenticatedContainerViewModel,
            UnlockedContainerViewModel activityContainerVm)
        {
            _activityContainerVm = activityContainerVm;
            _unauthenticatedContainerViewModel = unauthenticatedContainerViewModel;

            WindowContentViewModel = _unauthenticatedContainerViewModel;
        }

        public Task Handle(UserKeyPairUnlockedMessage notification, CancellationToken cancellationToken)
        {
            WindowContentViewModel = _activityContainerVm;
            return Task.CompletedTask;
        }

        public Task Handle(UserKeyPairCreatedMessage notification, CancellationToken cancellationToken)
        {
            WindowContentViewModel = _activityContainerVm;
            return Task.CompletedTask;
        }

        public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
        {
            if (notification.NewState is not (AppState.UserLoggedOut or AppState.NoUsers
                or AppState.LockPasswordAttemptsExceeded or AppState.LockUsedByOtherComputer))
            {
                return Task.CompletedTask;
            }

            WindowContentViewModel = _unauthenticatedContainerViewModel;

            return Task.CompletedTask;
        }
    }
}
