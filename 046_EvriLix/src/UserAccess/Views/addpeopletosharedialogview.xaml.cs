/*
 * Code-behind for the share dialog. On the first Loaded event it unhooks itself and sets
 * AccessListItemComparer as the custom sort of the "AddedUsers" collection view resource, so
 * entries with access are listed owner first, then accepted users.
 */
using EvriLix.UserAccess.Comparators;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace EvriLix.UserAccess.Views
{
    public partial class AddPeopleToShareView : UserControl
    {
        public AddPeopleToShareView()
        {
            InitializeComponent();
            Loaded += Hooks;
        }

        void Hooks(object sender, RoutedEventArgs e)
        {
            Loaded -= Hooks;
            SetAddedUsersOrder();
        }

        private void SetAddedUsersOrder()
        {
            ListCollectionView addedUsersCollectionView = (ListCollectionView)((CollectionViewSource)Resources["AddedUsers"]).View;
            addedUsersCollectionView.CustomSort = new AccessListItemComparer();
        }
    }
}
