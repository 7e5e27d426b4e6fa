/*
 * Code-behind for the locker name sync error view; it only loads its XAML.
 */
using EvriLix.UIControls.Windows;

namespace EvriLix.Cloud.Views
{
    public partial class LockerNameSyncErrorView
    {
        public LockerNameSyncErrorView()
        {
            InitializeComponent();
        }
    }
}
