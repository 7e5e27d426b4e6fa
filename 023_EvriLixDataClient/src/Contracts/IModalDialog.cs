/*
 * Contract for a dialog that shows itself modally through a window manager. A WPF window owns it,
 * and by default it is centered on that owner.
 */
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;

namespace EvriLix.Data.Client.Contracts
{
    public interface IModalDialog
    {
        DialogResult ShowDialog(
            IWindowManager windowManager,
            Window ownerWindow,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner,
            DialogResult defaultResult = DialogResult.None);
    }
}
