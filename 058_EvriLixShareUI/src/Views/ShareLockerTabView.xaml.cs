/*
 * Once first loaded, the control sorts its share list with a ShareListItemComparer set as the
 * custom sort on the list's default collection view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using EvriLix.ShareUI.Comparators;

namespace EvriLix.ShareUI.Views;

public partial class ShareLockerTabView : UserControl
{
    public ShareLockerTabView()
    {
        InitializeComponent();

        Loaded += Hooks;
    }

    private void Hooks(object sender, RoutedEventArgs e)
    {
        // Unsubscribing makes the comparer get set only on the first Loaded event.
        Loaded -= Hooks;

        SetSharesListComparer();
    }

    /// <summary>
    /// The cast requires the default view to be a ListCollectionView.
    /// </summary>
    private void SetSharesListComparer()
    {
        ((ListCollectionView) CollectionViewSource.GetDefaultView(ShareItemsList.ItemsSource)).CustomSort =
            new ShareListItemComparer();
    }
}
