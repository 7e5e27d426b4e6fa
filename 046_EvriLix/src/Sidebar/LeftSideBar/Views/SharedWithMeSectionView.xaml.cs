/*
 * Code-behind for the shared-lockers list. Once, on load, it sorts the list with
 * LockerListItemComparer. It also stops right-clicks on the list from routing further.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using EvriLix.Sidebar.LeftSideBar.Comparators;

namespace EvriLix.Sidebar.LeftSideBar.Views
{
    public partial class SharedWithMeSectionView : UserControl
    {
        public SharedWithMeSectionView()
        {
            InitializeComponent();
            Loaded += Hooks;
        }

        private void Hooks(object sender, RoutedEventArgs e)
        {
            // Unsubscribes so the sort is set only once, even if Loaded fires again.
            Loaded -= Hooks;

            SetLockersOrder();
        }

        private void SetLockersOrder()
        {
            // This cast assumes the default view of ItemsSource is a ListCollectionView; if it is
            // not, the cast throws.
            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(LockersListBox.ItemsSource);
            collectionView.CustomSort = new LockerListItemComparer();
        }

        private void ListBox_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            e.Handled = true;
        }
    }
}
