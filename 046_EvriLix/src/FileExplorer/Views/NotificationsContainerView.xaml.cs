/*
 * Shows notifications newest first. On first load it sets NotificationComparer as the custom sort
 * of the list's default collection view. It refreshes the list whenever the view model's
 * Notifications collection changes, and it scrolls to the top on each visibility change.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvriLix.Data.Client.Contracts.Notifications;
using EvriLix.FileExplorer.Comparators;
using EvriLix.FileExplorer.ViewModels;

namespace EvriLix.FileExplorer.Views
{
    public partial class NotificationsContainerView : UserControl
    {
        public NotificationsContainerView()
        {
            InitializeComponent();
            Loaded += OnComponentLoaded;
        }

        private void OnComponentLoaded(object sender, RoutedEventArgs e)
        {
            // Unhooked at once so a later Loaded does not add the subscriptions again.
            Loaded -= OnComponentLoaded;
            IsVisibleChanged += OnVisibilityChanged;
            ((NotificationsContainerViewModel)DataContext).Notifications.CollectionChanged += UpdateNotificationsList;
            ApplyNotificationCustomSort();
        }

        private void UpdateNotificationsList(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Refreshing makes the view apply the custom sort to the changed items again.
            Notifications.Items.Refresh();
        }

        private void OnVisibilityChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            NotificationsScroller.ScrollToTop();
        }

        private void ApplyNotificationCustomSort()
        {
            // CustomSort exists only on ListCollectionView, hence the cast of the default view.
            var view = (ListCollectionView)CollectionViewSource.GetDefaultView(Notifications.ItemsSource);
            view.CustomSort = new NotificationComparer();
        }
    }
}
