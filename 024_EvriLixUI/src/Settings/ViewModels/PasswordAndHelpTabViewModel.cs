/*
 * Handles the password and help tab's commands. Going back publishes a SettingsTabChangedMessage
 * with id 0, which the main settings view model turns into its tab index. Both logout commands go
 * through one helper that differs only by the all-devices flag. Changing the password and
 * resetting the recovery key each open a modal dialog bound to an injected view model, then ask
 * for the main window to be shown.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.Input;
using MediatR;
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Messages;
using EvriLix.UI.Core;
using EvriLix.UI.Dialogs.ViewModels;
using EvriLix.UI.Dialogs.Views;

namespace EvriLix.UI.Settings.ViewModels;

public partial class PasswordAndHelpTabViewModel(IMediator mediator, ResetMasterKeyDialogViewModel resetMasterKeyDialogViewModel,
    ResetRecoveryKeyDialogViewModel resetRecoveryKeyDialogViewModel) : BaseViewModel
{
    [RelayCommand]
    private async Task BackToMainSettings()
    {
        await mediator.Publish(new SettingsTabChangedMessage { SelectedTabId = 0 });
    }

    [RelayCommand]
    private async Task LogOutClicked()
    {
        await SendShowLogoutConfirmationMessage();
    }

    [RelayCommand]
    private async Task LogOutAllDevicesClicked()
    {
        await SendShowLogoutConfirmationMessage(true);
    }

    [RelayCommand]
    private async Task ChangePassword()
    {
        var dialog = new ResetMasterKeyDialogView
        {
            DataContext = resetMasterKeyDialogViewModel
        };

        // ShowDialog blocks until the dialog closes, so ShowMainWindowMessage is published only
        // after the user finishes with it.
        dialog.ShowDialog();

        await mediator.Publish(new ShowMainWindowMessage());
    }

    [RelayCommand]
    private async Task ResetRecoveryKey()
    {
        var dialog = new ResetRecoveryKeyDialogView
        {
            DataContext = resetRecoveryKeyDialogViewModel
        };
        dialog.ShowDialog();

        await mediator.Publish(new ShowMainWindowMessage());
    }

    [RelayCommand]
    private Task GetHelp()
    {
        // UseShellExecute must be true to open a web address through the system's default handler,
        // because the address is not an executable.
        Process.Start(new ProcessStartInfo("https://support.helpdesk.example/hc/en-us/requests/new")
        {
            UseShellExecute = true
        });

        return Task.CompletedTask;
    }

    /// <summary>
    /// The flag defaults to false, so a plain logout covers only this device, and the message's
    /// PublishStrategy is set to Sync.
    /// </summary>
    private async Task SendShowLogoutConfirmationMessage(bool logoutFromAllDevices = false) => await mediator.Publish(new ShowLogoutConfirmationDialog(logoutFromAllDevices)
    {
        PublishStrategy = PublishStrategy.Sync
    });
}
