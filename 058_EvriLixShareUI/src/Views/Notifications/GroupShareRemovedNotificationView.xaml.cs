/*
 * WPF user control whose whole appearance is defined in the matching XAML file.
 */
using System.Windows.Controls;

namespace EvriLix.ShareUI.Views.Notifications
{
    public partial class GroupShareRemovedNotificationView : UserControl
    {
        /// <summary>
        /// Adds no state or behaviour, so the control renders only what its markup declares.
        /// </summary>
        public GroupShareRemovedNotificationView()
        {
            InitializeComponent();
        }
    }
}
