/*
 * Backs the reboot confirmation dialog and can open it in two ways: through the mediator when a
 * restart is triggered, or through the system-reboot screen, which binds this same instance. Its
 * restart command calls the system service and reports failures as warnings, so a failed restart
 * leaves the dialog open.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;
using Application = System.Windows.Application;

public partial class SystemRebootConfirmationDialogViewModel : BaseViewModel, INotificationHandler<RestartTriggeredMessage>
{
    private readonly IExceptionHandler<SystemRebootConfirmationDialogViewModel> _exceptionHandler;
    private readonly ISystemRestartService _systemRestartService;
    private readonly IMainThreadScheduler _timeProvider;

    public SystemRebootConfirmationDialogViewModel(
        IExceptionHandler<SystemRebootConfirmationDialogViewModel> exceptionHandler,
        ISystemRestartService systemRestartService,
        IMainThreadScheduler timeProvider)
    {
        _systemRestartService = systemRestartService;
        _exceptionHandler = exceptionHandler;
        _timeProvider = timeProvider;
    }

    public Task Handle(RestartTriggeredMessage notification, CancellationToken cancellationToken)
    {
        // Mediator handlers may run off the UI thread, so Show is marshalled to the main thread,
        // where WPF windows must be created.
        return _timeProvider.InvokeAsync(Show);
    }

    [RelayCommand]
    public void Restart()
    {
        try
        {
            _systemRestartService.Restart();
        }
        catch (Exception exception)
        {
            _exceptionHandler.HandleAsWarning(exception, "Failed restarting system");
        }
    }

    private void Show()
    {
        // Because the main window is the owner, the dialog stays above it. ShowDialog blocks until
        // the dialog closes.
        SystemRebootConfirmationDialogView view = new SystemRebootConfirmationDialogView
        {
            DataContext = this,
            Owner = System.Windows.Application.Current.MainWindow,
        };

        view.ShowDialog();
    }
}
