/*
 * Drives the password and help settings tab. Its commands publish mediator messages that return to
 * the main settings tab or ask for a logout confirmation, for this device or for all devices.
 * Other commands open modal dialogs that reset the master key or the recovery key, and one starts
 * an external process for the support page. Each time a dialog opens, it gets the same injected
 * view model instance as its data context.
 */
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class PasswordAndHelpTabViewModel : BaseViewModel
{
private readonly IMediator _mediator;

private readonly ResetMasterKeyDialogViewModel _resetMasterKeyDialogViewModel;
private readonly ResetRecoveryKeyDialogViewModel _resetRecoveryKeyDialogViewModel;
private readonly IProcessStartService _processStartService;

public PasswordAndHelpTabViewModel(IMediator mediator, ResetMasterKeyDialogViewModel resetMasterKeyDialogViewModel, ResetRecoveryKeyDialogViewModel resetRecoveryKeyDialogViewModel, IProcessStartService processStartService)
{
    _resetRecoveryKeyDialogViewModel = resetRecoveryKeyDialogViewModel;
    _resetMasterKeyDialogViewModel = resetMasterKeyDialogViewModel;
    _mediator = mediator;
    _processStartService = processStartService;
}

[RelayCommand]
private async Task BackToMainSettings()
{
    await _mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = TabIndexes.MainSettings });
}

[RelayCommand]
private async Task LogOutClicked()
{
    await SendShowLogoutConfirmationMessage(false);
}

[RelayCommand]
private async Task LogOutAllDevicesClicked()
{
    await SendShowLogoutConfirmationMessage(true);
}

[RelayCommand]
private async Task ChangePassword()
{
    ResetMasterKeyDialogView dialog = new ResetMasterKeyDialogView
    {
        DataContext = _resetMasterKeyDialogViewModel
    };

    // ShowDialog returns only after the dialog closes, so the main window message below is
    // published once the user has finished with the dialog.
    dialog.ShowDialog();

    await _mediator.Publish(new ShowMainWindowMessage());
}

[RelayCommand]
private async Task ResetRecoveryKey()
{
    ResetRecoveryKeyDialogView dialog = new ResetRecoveryKeyDialogView
    {
        DataContext = _resetRecoveryKeyDialogViewModel
    };

    dialog.ShowDialog();

    await _mediator.Publish(new ShowMainWindowMessage());
}

[RelayCommand]
private Task GetHelp()
{
    // The support address goes to the process start service and is not opened inside the app, so
    // the command completes synchronously.
    _processStartService.StartProcess("https://support.vault.example/hc/en-us/requests/new");
    return Task.CompletedTask;
}

private async Task SendShowLogoutConfirmationMessage(bool logoutFromAllDevices)
{
    // The flag travels inside the message: LogOutClicked passes false and LogOutAllDevicesClicked
    // passes true.
    await _mediator.Publish(new ShowLogoutConfirmationDialog(logoutFromAllDevices) { PublishStrategy = PublishStrategy.AsyncContinueOnException });
}
}
