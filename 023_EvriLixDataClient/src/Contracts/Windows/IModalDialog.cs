/*
 * A modal dialog states its DialogType, shows asynchronously to yield a DialogResult, and closes
 * with a given result.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.Data.Client.Enums;

namespace EvriLix.Data.Client.Contracts.Windows
{
    public interface IModalDialog
    {
        DialogType DialogType { get; }

        DialogResult ModalDialogResult { get; }

        Task Close(DialogResult result = DialogResult.None);

        Task<DialogResult> ShowDialog();
    }
}
