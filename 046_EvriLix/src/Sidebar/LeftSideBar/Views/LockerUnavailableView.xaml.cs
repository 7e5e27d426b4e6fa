/*
 * Code-behind for the unavailable-locker dialog window; it only loads its XAML.
 */
using System.Windows;
using EvriLix.Core.Extensions;
using EvriLix.Services;
using EvriLix.UIControls.Windows;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class LockerUnavailableView : DialogWindow
    {
        public LockerUnavailableView()
        {
            InitializeComponent();
        }
    }
}
