/*
 * Code-behind for the share badge that only loads its XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Sidebar.LockerInfo.Views
{
    /// <summary>
    /// Interaction logic for ShareBadgeView.xaml
    /// </summary>
    public partial class ShareBadgeView : UserControl
    {
        public ShareBadgeView()
        {
            InitializeComponent();
        }
    }
}
