/*
 * Code-behind for the dialog progress window; it only loads its XAML into a DialogWindow.
 */
using EvriLix.UIControls.Windows;
using System.Windows.Controls;

namespace EvriLix.ProgressBar.Views
{
    public partial class ProgressBarDialogView : DialogWindow
    {
        public ProgressBarDialogView()
        {
            this.InitializeComponent();
        }
    }
}
