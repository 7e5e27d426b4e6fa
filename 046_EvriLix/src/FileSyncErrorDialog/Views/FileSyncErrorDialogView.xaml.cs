/*
 * Code-behind for the sync error dialog window. It only loads its XAML layout in the constructor,
 * and any other behaviour comes from the DialogWindow base class.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.FileSyncErrorDialog.ViewModels;
using EvriLix.UIControls;
using EvriLix.UIControls.Windows;

namespace EvriLix.FileSyncErrorDialog.Views
{
    /// <summary>
    /// Interaction logic for FileSyncErrorDialogView.xaml
    /// </summary>
    public partial class FileSyncErrorDialogView : DialogWindow
    {
        public FileSyncErrorDialogView()
        {
            InitializeComponent();
        }
    }
}
