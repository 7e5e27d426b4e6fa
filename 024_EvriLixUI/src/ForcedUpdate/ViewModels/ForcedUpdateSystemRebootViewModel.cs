/*
 * Opens the reboot confirmation dialog from the reboot screen, reusing the injected dialog view
 * model as the dialog's data context.
 */
using CommunityToolkit.Mvvm.Input;

using EvriLix.UI.Core;
using EvriLix.UI.ForcedUpdate.Views;

namespace EvriLix.UI.ForcedUpdate.ViewModels;

public partial class ForcedUpdateSystemRebootViewModel : BaseViewModel
{
    private readonly SystemRebootConfirmationDialogViewModel _confirmationDialogViewModel;

    public ForcedUpdateSystemRebootViewModel(SystemRebootConfirmationDialogViewModel confirmationDialogViewModel)
    {
        _confirmationDialogViewModel = confirmationDialogViewModel;
    }

    /// <summary>
    /// ShowDialog blocks until the dialog closes, and no owner window is set here.
    /// </summary>
    [RelayCommand]
    public void ShowModal()
    {
        new SystemRebootConfirmationDialogView
        {
            DataContext = _confirmationDialogViewModel
        }.ShowDialog();
    }
    
}
