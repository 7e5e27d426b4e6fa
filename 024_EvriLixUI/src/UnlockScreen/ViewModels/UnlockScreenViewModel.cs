/*
 * Backs the unlock screen. It exposes the key-entry view model, sends a screen analytics event
 * when loaded, and offers a reset flow that shows a modal dialog and then publishes a request for
 * the main window. As a MediatR handler for ApplicationStateChanged, it publishes a request to
 * show itself as the unauthenticated screen whenever the new state is Locked.
 */
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts.Analytics;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Enums;
using EvriLix.Shared.Data.Messages;
using EvriLix.Shared;
using EvriLix.UI.Core;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;
using EvriLix.UI.Messages;

namespace EvriLix.UI.UnlockScreen.ViewModels;

public partial class UnlockScreenViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly ResetMasterKeyDialogViewModel _resetMasterKeyDialogViewModel;
    private readonly IAnalyticsService _analyticsService;
    private readonly IMediator _mediator;
    public EvriLixKeyViewModel EvriLixKeyViewModel { get; }
    /// <summary>
    /// Reset is offered in every app mode except Desktop. The mode is read once, when this view
    /// model is created.
    /// </summary>
    public bool IsResetPasswordVisible { get; } = AppModeReader.GetAppMode() != AppRuntimeMode.Desktop;

    public UnlockScreenViewModel(
        ResetMasterKeyDialogViewModel resetMasterKeyDialogViewModel,
        EvriLixKeyViewModel evriLixKeyViewModel,
        IMediator mediator,
        IAnalyticsService analyticsService)
    {
        _resetMasterKeyDialogViewModel = resetMasterKeyDialogViewModel;
        _mediator = mediator;
        _analyticsService = analyticsService;
        EvriLixKeyViewModel = evriLixKeyViewModel;
    }

    [RelayCommand]
    private async Task ResetPassword()
    {
        // ShowDialog blocks until the dialog closes, so ShowMainWindowMessage is published only
        // afterwards.
        new ResetMasterKeyDialogView
        {
            DataContext = _resetMasterKeyDialogViewModel
        }.ShowDialog();

        await _mediator.Publish(new ShowMainWindowMessage());
    }

    [RelayCommand]
    private void Loaded()
    {
        _analyticsService.SendEvent(
            AnalyticsEvent.Screen,
            new AnalyticsScreen()
            {
                Screen = ScreenName.Unlock
            });
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        if (notification.NewState != AppState.Locked)
        {
            return Task.CompletedTask;
        }

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
