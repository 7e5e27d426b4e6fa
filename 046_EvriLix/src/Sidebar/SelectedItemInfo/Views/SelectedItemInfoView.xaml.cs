/*
 * Routes clicks on the info image to the view model's TogglePopup, attaching that handler once, on
 * first Loaded, from the DataContext present then.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.Sidebar.SelectedItemInfo.Views
{
    public partial class SelectedItemInfoView
    {
        private event EventHandler ClickedOnInfoImage;
 
        public SelectedItemInfoView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }
 
        private void HookEvents(object sender, RoutedEventArgs eventArgs)
        {
            if (DataContext is ViewModels.SelectedItemInfoViewModel viewModel)
            {
                // The captured sender is the view that raised Loaded, not the clicked image, so
                // the popup code looks up the info image within the whole view.
                ClickedOnInfoImage += async (s, e) => await viewModel.TogglePopup(sender, null);
            }
 
            Loaded -= HookEvents;
        }
 
        private void InfoImage_Click(object sender, RoutedEventArgs e)
        {
            ClickedOnInfoImage?.Invoke(sender, e);
        }
    }
}
