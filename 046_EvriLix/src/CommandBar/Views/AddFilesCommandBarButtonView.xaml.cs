/*
 * Code-behind for the add-files command-bar button view; only loads its XAML.
 */
using System.Windows.Controls;

namespace EvriLix.CommandBar.Views
{
    public partial class AddFilesCommandBarButtonView : UserControl
    {
        public AddFilesCommandBarButtonView()
        {
            InitializeComponent();
        }
    }
}
