/*
 * Confirmation shown when the app is closed during encryption. Yes means cancel encryption and
 * close, No means keep encrypting, and the service hands this result back to its caller.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Data.Client.Enums;
using EvriLix.SystemBase.Utils;
using EvriLix.Data.Client.Contracts;
using EvriLix.Application;

namespace EvriLix.Services.LockerDialog.ViewModels;

[AppScope(Scope.InstancePerDependency, false, AppUsing.NavigationUI)]
public class ConfirmCloseWhileEncryptingViewModel : ModalDialogScreen
{
    public ConfirmCloseWhileEncryptingViewModel(IDialogService dialogService) : base(dialogService)
    {
    }

    public override DialogType DialogType => DialogType.ConfirmCloseWhileEncrypting;

    public Task ContinueEncryption()
    {
        return Close(DialogResult.No);
    }

    public Task CancelEncryptionAndClose()
    {
        return Close(DialogResult.Yes);
    }
}
