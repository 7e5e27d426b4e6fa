/*
 * Presents the welcome screen for a signed-in user who still needs a key pair, and opens the
 * set-up window as a modal dialog. When the app state becomes LoggedInNotUnlocked, it publishes a
 * message to activate this screen. Loading the view or running the SetUp command shows the dialog,
 * and ShowMainWindowMessage is published once the dialog returns. A UserKeyPairCreatedMessage
 * closes the dialog on the main thread.
 */
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using CommunityToolkit.Mvvm.Input;

namespace EvriLix.UI
{
    public partial class WelcomeScreenViewModel : BaseViewModel,
        INotificationHandler<ApplicationStateChanged>, INotificationHandler<UserKeyPairCreatedMessage>
    {
        private readonly IMediator _mediator;
        private readonly IMainThreadScheduler _mainThreadScheduler;
        private readonly SetUpWindowViewModel _setUpWindowViewModel;
        private readonly IProcessStartService _processStartService;
        /// <summary>
        /// Holds only the latest window; each ShowDialog call creates a fresh one bound to the same
        /// shared set-up view model.
        /// </summary>
        private SetUpWindow? _modal;

        public WelcomeScreenViewModel(
            SetUpWindowViewModel setUpWindowViewModel,
            IMediator mediator,
            IMainThreadScheduler mainThreadScheduler,
            IProcessStartService processStartService)
        {
            _setUpWindowViewModel = setUpWindowViewModel;
            _mediator = mediator;
            _mainThreadScheduler = mainThreadScheduler;
            _processStartService = processStartService;
        }

        [RelayCommand]
        private async Task SetUp()
        {
            ShowDialog();
            // ShowDialog blocks until the window closes, so this publish happens only after set-up
            // ends or is dismissed.
            await _mediator.Publish(new ShowMainWindowMessage());
        }

        [RelayCommand]
        private void OpenOnWeb()
        {
            _processStartService.StartProcess("https://cloud.example/");
        }

        [RelayCommand]
        private async Task Logout()
        {
            await _mediator.Publish(new ShowLogoutConfirmationDialog(false)
            {
                PublishStrategy = PublishStrategy.ParallelNoWait
            });
        }

        [RelayCommand]
        private async Task Loaded()
        {
            ShowDialog();
            await _mediator.Publish(new ShowMainWindowMessage());
        }

        public async Task Handle(UserKeyPairCreatedMessage notification, CancellationToken cancellationToken)
        {
            // Close runs through the main thread scheduler; closing makes the pending ShowDialog
            // return, so the awaiting command also publishes ShowMainWindowMessage.
            await _mainThreadScheduler.InvokeAsync(() => _modal?.Close());
            await _mediator.Publish(new ShowMainWindowMessage(), cancellationToken);
        }

        public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
        {
            // Only a signed-in user without a key pair (LoggedInNotUnlocked) gets this set-up screen;
            // all other states are ignored.
            if (notification.NewState != AppState.LoggedInNotUnlocked)
            {
                return Task.CompletedTask;
            }

            return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
        }

        private bool? ShowDialog()
        {
            _modal = new SetUpWindow { DataContext = _setUpWindowViewModel };
            return _modal.ShowDialog();
        }
    }
}
