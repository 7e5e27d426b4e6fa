/*
 * Backs the unlock screen. It exposes the nested key view model, sends a screen-view analytics
 * event on load, and opens the master-key reset dialog. As a MediatR notification handler, it
 * publishes a message carrying itself whenever the application state becomes Unlock.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;
public partial class UnlockScreenViewModel : BaseViewModel, INotificationHandler<ApplicationStateChanged>
{
    private readonly ResetMasterKeyDialogViewModel _resetMasterKeyDialogViewModel;
    private readonly IAnalyticsService _analyticsService;
    private readonly IMediator _mediator;

    /// <summary>
    /// Evaluated once per instance. The reset option is hidden when the app runs in MSIX mode.
    /// </summary>
    public bool IsResetPasswordVisible { get; } = AppModeReader.GetAppMode() != AppRuntimeMode.MSIX;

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

    public EvriLixKeyViewModel EvriLixKeyViewModel { get; }

    [RelayCommand]
    private async Task ResetPassword()
    {
        // ShowDialog blocks until the dialog closes. The main-window message is then published
        // whatever the dialog's outcome.
        new ResetMasterKeyDialogView { DataContext = _resetMasterKeyDialogViewModel }.ShowDialog();
        await _mediator.Publish(new ShowMainWindowMessage());
    }

    [RelayCommand]
    private void Loaded()
    {
        _analyticsService.SendEvent(AnalyticsEvent.ScreenView, new AnalyticsScreen()
        {
            Screen = ScreenName.Unlock
        });
    }

    public Task Handle(ApplicationStateChanged notification, CancellationToken cancellationToken)
    {
        // Every state other than Unlock is ignored with an already completed task.
        if (notification.NewState != AppState.Unlock)
            return Task.CompletedTask;

        return _mediator.Publish(new ActivateUnauthenticatedScreenMessage(this));
    }
}
