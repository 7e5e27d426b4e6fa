/*
 * Hosts the screens shown before the user is signed in, swapping the content and an error overlay
 * in response to mediator notifications. Activation messages replace the content and re-raise the
 * user-derived footer properties. An authentication error creates an error view model, which a
 * close message or the start of logout clears. The footer values are computed on each read from
 * the current user and app state, so the view only sees new values when RefreshUserInformation
 * raises their change events.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts.ApplicationState;
using EvriLix.Shared.Contracts.Users;
using EvriLix.Shared.Core.Events;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared.Data.Messages.Authentication;
using EvriLix.UI.Core;
using EvriLix.UI.ErrorState.ViewModels;
using EvriLix.UI.LoginScreen.ViewModels;
using EvriLix.UI.LoginScreen.ViewModels.ActivationPin;
using EvriLix.UI.Messages;

namespace EvriLix.UI.Containers.ViewModels;

public partial class UnauthenticatedContainerViewModel : BaseViewModel,
    INotificationHandler<CloseErrorMessage>,
    INotificationHandler<ActivateUnauthenticatedScreenMessage>,
    INotificationHandler<LogoutChainStartedMessage>,
    INotificationHandler<AuthenticationErrorMessage>
{
    private readonly IApplicationStateManager _appStateManager;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IMediator _mediator;

    public UnauthenticatedContainerViewModel(
        LoginScreenViewModel loginScreenViewModel,
        IApplicationStateManager appStateManager,
        ICurrentUserProvider currentUserProvider,
        IMediator mediator)
    {
        _mediator = mediator;
        _currentUserProvider = currentUserProvider;
        _appStateManager = appStateManager;
        ContentViewModel = loginScreenViewModel;
    }

    /// <summary>
    /// Empty string when no user is set, so the binding never receives null.
    /// </summary>
    public string UserEmail => _currentUserProvider.User?.Email ?? string.Empty;

    public bool ShowDetailedFooter => _currentUserProvider.User != null &&
                                      _appStateManager.CurrentState != AppState.AccountDeleted;

    private void RefreshUserInformation()
    {
        OnPropertyChanged(nameof(UserEmail));
        OnPropertyChanged(nameof(ShowDetailedFooter));
    }

    [RelayCommand]
    private void GetHelp()
    {
        // UseShellExecute lets the shell open the URL with its registered handler instead of
        // treating it as an executable path.
        Process.Start(
            new ProcessStartInfo("https://support.example/hc/en-us/requests/new") { UseShellExecute = true });
    }

    [RelayCommand]
    private async Task Logout()
    {
        await _mediator.Publish(new ShowLogoutConfirmationDialog(false)
            { PublishStrategy = PublishStrategy.AsyncContinueOnException });
    }

    public Task Handle(ActivateUnauthenticatedScreenMessage notification, CancellationToken cancellationToken)
    {
        ContentViewModel = notification.Screen;

        RefreshUserInformation();

        return Task.CompletedTask;
    }

    public Task Handle(AuthenticationErrorMessage notification, CancellationToken cancellationToken)
    {
        // Each authentication error replaces any overlay already shown with a new one.
        ErrorViewModel = new ErrorViewModel(_mediator, notification.ErrorMessage, true);

        return Task.CompletedTask;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        RefreshUserInformation();
        // Starting logout drops any shown error overlay, as well as refreshing the footer values.
        ErrorViewModel = null;

        return Task.CompletedTask;
    }

    public Task Handle(CloseErrorMessage notification, CancellationToken cancellationToken)
    {
        ErrorViewModel = null;

        return Task.CompletedTask;
    }

    #region notifications

    /// <summary>
    /// Generated observable properties; the view binds to these, so assigning them in the handlers
    /// changes what is shown.
    /// </summary>
    [ObservableProperty]
    private BaseViewModel _contentViewModel;

    [ObservableProperty]
    private BaseViewModel _errorViewModel;

    #endregion
}
