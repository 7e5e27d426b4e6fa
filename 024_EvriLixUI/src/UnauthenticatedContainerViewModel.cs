/*
 * Hosts the screens shown before sign-in and relays MediatR notifications into two bindable slots.
 * ContentViewModel holds the active screen and starts as the login screen. ErrorViewModel holds an
 * error banner or null. Activation and logout messages re-raise change notices for the computed
 * user fields, because those read the current user and app state on each access and raise nothing
 * themselves. An authentication error fills the error slot, and a close-error or logout message
 * empties it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using System.Threading;
using System.Threading.Tasks;

namespace EvriLix.UI;

public partial class UnauthenticatedContainerViewModel :
    BaseViewModel,
    INotificationHandler<CloseErrorMessage>,
    INotificationHandler<ActivateUnauthenticatedScreenMessage>,
    INotificationHandler<LogoutChainStartedMessage>,
    INotificationHandler<AuthenticationErrorMessage>
{
    private readonly IApplicationStateManager _appStateManager;
    private readonly ICurrentUserProvider _currentUserProvider;
    private readonly IMediator _mediator;
    private readonly IProcessStartService _processStartService;

    public UnauthenticatedContainerViewModel(
        LoginScreenViewModel loginScreenViewModel,
        IApplicationStateManager appStateManager,
        ICurrentUserProvider currentUserProvider,
        IProcessStartService processStartService,
        IMediator mediator
    )
    {
        _mediator = mediator;
        _currentUserProvider = currentUserProvider;
        _appStateManager = appStateManager;
        _processStartService = processStartService;
        ContentViewModel = loginScreenViewModel;
    }

    [ObservableProperty]
    private BaseViewModel? _contentViewModel;

    [ObservableProperty]
    private BaseViewModel? _errorViewModel;

    public string UserEmail => _currentUserProvider.User?.Email ?? string.Empty;

    /// <summary>
    /// True only when a user is known and the app state is anything other than Locked.
    /// </summary>
    public bool ShowDetailedFooter => _currentUserProvider.User != null && _appStateManager.CurrentState != Shared.Data.AppState.Locked;

    /// <summary>
    /// UserEmail and ShowDetailedFooter are computed on read, so bindings see a new user or state
    /// only after these notices are raised; screen activation and logout start call this.
    /// </summary>
    private void RefreshUserInformation()
    {
        OnPropertyChanged(nameof(UserEmail));
        OnPropertyChanged(nameof(ShowDetailedFooter));
    }

    [RelayCommand]
    private void GetHelp()
    {
        _processStartService.StartProcess("https://support.example/hc/en-us/requests/new");
    }

    [RelayCommand]
    private async Task Logout()
    {
        // The publish is awaited, but showing the dialog is up to whichever handler receives the
        // message.
        await _mediator.Publish(new ShowLogoutConfirmationDialog(false) { PublishStrategy = PublishStrategy.Async });
    }

    public Task Handle(ActivateUnauthenticatedScreenMessage notification, CancellationToken cancellationToken)
    {
        ContentViewModel = notification.Screen;
        RefreshUserInformation();
        return Task.CompletedTask;
    }

    public Task Handle(AuthenticationErrorMessage notification, CancellationToken cancellationToken)
    {
        // A newer authentication error replaces any error already shown.
        ErrorViewModel = new ErrorViewModel(_mediator, notification.ErrorMessage, true);
        return Task.CompletedTask;
    }

    public Task Handle(LogoutChainStartedMessage notification, CancellationToken cancellationToken)
    {
        RefreshUserInformation();
        ErrorViewModel = null;
        return Task.CompletedTask;
    }

    public Task Handle(CloseErrorMessage notification, CancellationToken cancellationToken)
    {
        ErrorViewModel = null;
        return Task.CompletedTask;
    }
}
