/*
 * Code-behind for the delete-locker dialog window; it only loads its XAML.
 */
using EvriLix.Core.Extensions;
using EvriLix.Core.Settings;
using EvriLix.UIControls.Windows;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class DeleteLockerView : DialogWindow
    {
        public DeleteLockerView()
        {
            InitializeComponent();
        }
    }
}
