/*
 * Drives the login screen's two spinners. Login and Register set their flag and start an external
 * authentication flow. Progress messages from the mediator then overwrite both flags. A 10-second
 * fallback timer clears both spinners if no progress report arrives in time. When the app becomes
 * unauthenticated, the view model asks, through a message carrying itself, to be activated as the
 * visible unauthenticated screen.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;
using R3;
using Unit = R3.Unit;
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvriLix.UI;

public partial class LoginScreenViewModel
    : BaseViewModel,
        INotificationHandler<AuthProgressMessage>,
        INotificationHandler<ApplicationStateChanged>,
        IDisposable
{
    private readonly TimeSpan _loadingTimeOut = TimeSpan.FromSeconds(10);
    private readonly Subject<Unit> _startTimer;
    private readonly Subject<Unit> _stopTimer;
    private readonly IMediator _mediator;
    private readonly IOAuthService _oAuthService;
    private readonly IProcessStartService _processStartService;
    private readonly IDisposable _subscription;

    [ObservableProperty]
    private bool _isLoginLoading = true;

    [ObservableProperty]
    private bool _isRegisterLoading;

    public LoginScreenViewModel(
        IOAuthService oAuthService,
        ITimeProvidersSource timeProvidersSource,
        IProcessStartService processStartService,
        IMediator mediator)
    {
        _oAuthService = oAuthService;
        _mediator = mediator;
        _processStartService = processStartService;

        _startTimer = new Subject<Unit>();
        _stopTimer = new Subject<Unit>();
        // Each start signal creates its own 10-second timer on the dispatcher's time provider. A
        // stop signal cancels only timers that are already running. For example, a Login followed
        // 4 seconds later by a progress message reporting an active flow never fires. With no such
        // message, both flags drop to false at 10 seconds.
        _subscription = _startTimer
            .SelectMany(__ => Observable.Timer(_loadingTimeOut, timeProvidersSource.Dispatcher)
                .TakeUntil(_stopTimer))
            .Subscribe(__ =>
            {
                IsLoginLoading = IsRegisterLoading = false;
            });
    }

    [RelayCommand]
    private void OpenOnWeb()
    {
        _processStartService.StartProcess(uri: "https://cloud.vault.example/");
    }

    [RelayCommand]
    private async Task Login()
    {
        IsLoginLoading = true;

        // If the flow could not begin, the spinner is cleared at once and no timer is started.
        if (!await _oAuthService.BeginLoginFlow())
        {
            IsLoginLoading = false;
            return;
        }

        _startTimer.OnNext(Unit.Default);
    }

    [RelayCommand]
    private async Task Register()
    {
        IsRegisterLoading = true;

        if (!await _oAuthService.BeginRegisterFlow())
        {
            IsRegisterLoading = false;
            return;
        }

        _startTimer.OnNext(Unit.Default);
    }

    [RelayCommand]
    private void GetHelp()
    {
        _processStartService.StartProcess(uri: "https://support.vault.example/hc/en-us/requests/new");
    }

    public Task Handle(AuthProgressMessage notification, CancellationToken cancellationToken)
    {
        IsRegisterLoading = notification.RegisterInProgress;
        IsLoginLoading = notification.LoginInProgress;

        // An active flow was reported, so pending fallbacks are cancelled and the spinner stays
        // up. When both flags are false, the timer keeps running, and when it fires it clears
        // flags that are already false.
        if (IsRegisterLoading || IsLoginLoading)
        {
            _stopTimer.OnNext(Unit.Default);
        }

        return Task.CompletedTask;
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        if (notification.NewState != AppState.Unauthenticated)
        {
            return Task.CompletedTask;
        }

        // Every other state is ignored.
        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }

    public void Dispose()
    {
        // Ends the timer subscription, so no pending timeout touches the flags after disposal.
        _subscription.Dispose();
    }
}
