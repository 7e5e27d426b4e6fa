/*
 * Contract for showing dialogs: a Caliburn screen returns a nullable bool, and an IModalDialog
 * returns a WinForms DialogResult.
 */
using System.Windows;
using System.Windows.Forms;
using Caliburn.Micro;
using EvriLix.Data.Client.Abstract;

namespace EvriLix.Data.Client.Contracts
{
    public interface IDialogService
    {
        bool? ShowDialog(Caliburn.Micro.Screen dialog);
        DialogResult ShowDialog(IModalDialog dialogViewModel,
            DialogResult defaultResult = DialogResult.None);
    }
}
