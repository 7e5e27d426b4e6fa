/*
 * Code-behind for the files-in-use dialog window; it only loads the XAML-defined content through
 * InitializeComponent.
 */
using System.Windows;
using EvriLix.Application;
using EvriLix.UIControls.Windows;

namespace EvriLix.FilesInUseDialog.Views {
    /// <summary>
    /// Interaction logic for FilesInUseDialogView.xaml
    /// </summary>
    public partial class FilesInUseDialogView : DialogWindow {
        public FilesInUseDialogView() {
            InitializeComponent();
        }
    }
}
