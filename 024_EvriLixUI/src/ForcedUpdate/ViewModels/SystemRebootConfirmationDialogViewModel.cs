/*
 * Drives the system reboot confirmation dialog and can also open it. As a MediatR notification
 * handler, it reacts to RestartTriggeredMessage by showing the dialog with itself as the data
 * context. The Restart command asks the restart service to reboot and reports any failure as a
 * warning.
 */
using System.Diagnostics.CodeAnalysis;
using System.Windows;

using CommunityToolkit.Mvvm.Input;

using MediatR;

using EvriLix.Shared.Contracts;
using EvriLix.Shared.Contracts.Exceptions;
using EvriLix.Shared.Contracts.Reactive;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.UI.Core;
using EvriLix.UI.ForcedUpdate.Views;

namespace EvriLix.UI.ForcedUpdate.ViewModels;

public partial class SystemRebootConfirmationDialogViewModel : BaseViewModel, INotificationHandler<RestartTriggeredMessage>
{
    private readonly ISystemRestartService _systemRestartService;
    private readonly IMainThreadScheduler _timeProvider;
    private readonly IExceptionHandler<SystemRebootConfirmationDialogViewModel> _exceptionHandler;

    public SystemRebootConfirmationDialogViewModel(
        IExceptionHandler<SystemRebootConfirmationDialogViewModel> exceptionHandler,
        ISystemRestartService systemRestartService,
        IMainThreadScheduler timeProvider)
    {
        _systemRestartService = systemRestartService;
        _exceptionHandler = exceptionHandler;
        _timeProvider = timeProvider;
    }
    
    /// <summary>
    /// WPF windows must be created on the UI thread, so creation goes through the main thread
    /// scheduler. Setting Owner to the main window keeps the modal dialog tied to that window.
    /// </summary>
    public Task Handle(RestartTriggeredMessage notification, CancellationToken cancellationToken)
        => _timeProvider.InvokeAsync(() =>
        {
            new SystemRebootConfirmationDialogView
            {
                DataContext = this,
                Owner = Application.Current.MainWindow
            }.ShowDialog();
        });
    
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
}
