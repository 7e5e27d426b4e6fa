/*
 * Contract for the permanent-delete confirmation dialog, with one call per case, each resolving to
 * the user's choice.
 */
using System.Threading.Tasks;
using System.Windows.Forms;
using EvriLix.UICommon.Interfaces;

namespace EvriLix.TrashBinUI.Interfaces
{
    public interface IHardDeleteConfirmationViewModel
    {
        Task <DialogResult> ShowForEmptyingTrashBin();
        Task <DialogResult> ShowForSingleFile();
    }
}
