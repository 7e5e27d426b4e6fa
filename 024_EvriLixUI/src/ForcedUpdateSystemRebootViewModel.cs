/*
 * Backs the system-reboot screen with one command that opens the reboot confirmation window as a
 * modal dialog. The dialog is bound to the injected confirmation view model.
 */
using System.Windows;
using CommunityToolkit.Mvvm.Input;
using EvriLix.UI.Core;

namespace EvriLix.UI;

public partial class ForcedUpdateSystemRebootViewModel
    : BaseViewModel
{
    private readonly SystemRebootConfirmationDialogViewModel _confirmationDialogViewModel;

    public ForcedUpdateSystemRebootViewModel(SystemRebootConfirmationDialogViewModel confirmationDialogViewModel)
    {
        _confirmationDialogViewModel = confirmationDialogViewModel;
    }

    [RelayCommand]
    public void ShowModal()
    {
        // Unlike the message-driven path in that view model, this window is given no owner.
        SystemRebootConfirmationDialogView view = new SystemRebootConfirmationDialogView
        {
            DataContext = _confirmationDialogViewModel,
        };

        view.ShowDialog();
    }
}
