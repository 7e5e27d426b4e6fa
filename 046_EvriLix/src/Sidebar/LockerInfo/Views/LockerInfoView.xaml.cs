/*
 * Code-behind for the locker info panel; once loaded, it routes clicks on the info image to the
 * view model's TogglePopup.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using EvriLix.Sidebar.LockerInfo.ViewModels;

namespace EvriLix.Sidebar.LockerInfo.Views
{
    /// <summary>
    /// Interaction logic for LockerInfoView.xaml
    /// </summary>
    public partial class LockerInfoView : UserControl
    {
        public LockerInfoView()
        {
            InitializeComponent();
            Loaded += HookEvents;
        }

        private void HookEvents(object sender, RoutedEventArgs eventArgs)
        {
            var viewModel = DataContext as LockerInfoViewModel;
            if (viewModel != null)
            {
                // TogglePopup receives the sender captured from the Loaded event, which is this
                // view, together with a null second argument.
                ClickedOnInfoImage += async (object s, EventArgs e) =>
                {
                    await viewModel.TogglePopup(sender, null);
                };
            }

            // Unsubscribing makes the hook run only on the first load, so a later reload does not
            // attach a second click handler.
            Loaded -= HookEvents;
        }

        private event EventHandler? ClickedOnInfoImage;

        private void InfoImage_Click(object sender, RoutedEventArgs e)
            => ClickedOnInfoImage?.Invoke(sender, e);
    }
}
