/*
 * Declares a way to show something as a modal dialog owned by a WPF window, returning a WinForms
 * DialogResult; by default it centres on the owner and the default result is None.
 */
using System.Windows;
using Caliburn.Micro;

namespace EvriLix.Application.Abstract
{
    public interface IModalDialog
    {
        System.Windows.Forms.DialogResult ShowDialog(
            IWindowManager windowManager,
            Window ownerWindow,
            WindowStartupLocation windowStartupLocation = WindowStartupLocation.CenterOwner,
            System.Windows.Forms.DialogResult defaultResult = System.Windows.Forms.DialogResult.None
            );
    }
}
