/*
 * The welcome screen's view model. SetUp and Loaded open a modal SetUpWindow bound to the shared
 * SetUpWindowViewModel, wait until it closes, and then publish ShowMainWindowMessage. When a key
 * pair is created, the handler closes that modal on the main thread and publishes the same
 * message. When the application state becomes UnauthenticatedShown, it publishes a message asking
 * for this screen to be activated.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.UI.Core;
using EvriLix.UI.Messages;
using EvriLix.UI.WelcomeScreen.Views;

namespace EvriLix.UI.WelcomeScreen.ViewModels;

public partial class WelcomeScreenViewModel : BaseViewModel,
    INotificationHandler<ApplicationStateChanged>,
    INotificationHandler<UserKeyPairCreatedMessage>
{
    #region Fields

    /// <summary>
    /// Holds the most recently opened window so the key-pair handler can close it.
    /// </summary>
    private SetUpWindow? _modal;
    private readonly IMediator _mediator;
    private readonly IMainThreadScheduler _mainThreadScheduler;
    /// <summary>
    /// The same instance backs every set-up window, so its fields carry over from one dialog to the
    /// next.
    /// </summary>
    private readonly SetUpWindowViewModel _setUpWindowViewModel;

    #endregion

    public WelcomeScreenViewModel(
       SetUpWindowViewModel setUpWindowViewModel, IMediator mediator, IMainThreadScheduler mainThreadScheduler
    )
    {
        _setUpWindowViewModel = setUpWindowViewModel;
        _mediator = mediator;
        _mainThreadScheduler = mainThreadScheduler;
    }

    #region Public commands

    [RelayCommand]
    private async Task SetUp()
    {
        // ShowDialog blocks until the window closes, so the message is published only afterwards.
        ShowDialog();
        await _mediator.Publish(new ShowMainWindowMessage());
    }

    [RelayCommand]
    private static void OpenOnWeb()
    {
        Process.Start(new ProcessStartInfo("https://cloud.example/") { UseShellExecute = true });
    }

    [RelayCommand]
    private async Task Logout() 
        => await _mediator.Publish(new ShowLogoutConfirmationDialog(false) { PublishStrategy = PublishStrategy.ParallelNoWait });

    [RelayCommand]
    private async Task Loaded()
    {
        ShowDialog();
        await _mediator.Publish(new ShowMainWindowMessage());
    }

    #endregion

    #region Handler
    public async Task Handle(UserKeyPairCreatedMessage notification, CancellationToken cancellationToken)
    {
        // Close runs through the main-thread scheduler because the window belongs to the UI thread
        // and this handler may run elsewhere.
        await _mainThreadScheduler.InvokeAsync(() =>
        {
            _modal?.Close();
        });
        await _mediator.Publish(new ShowMainWindowMessage(), cancellationToken);
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Any other state completes at once without publishing.
        return notification.NewState != AppState.UnauthenticatedShown
            ? Task.CompletedTask
            : _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
    #endregion

    /// <summary>
    /// Each call creates a new window, replaces _modal and returns the dialog result.
    /// </summary>
    private bool? ShowDialog()
    {
        _modal = new SetUpWindow
        {
            DataContext = _setUpWindowViewModel
        };

        return _modal.ShowDialog();
    }
}
