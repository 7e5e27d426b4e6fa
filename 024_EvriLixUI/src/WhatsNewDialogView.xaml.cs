/*
 * What's-new dialog code-behind that connects the view model's CloseAction to closing the window.
 * It moves keyboard focus as the QR overlay and the page title change. It also lets Escape shrink
 * an enlarged QR preview before the key goes anywhere else. The view-model hooks are set up in
 * Loaded, and only if the DataContext is a WhatsNewDialogViewModel at that moment.
 */
using System.ComponentModel;
using System.Windows;
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI;

public partial class WhatsNewDialogView {
    public WhatsNewDialogView() {
        this.InitializeComponent();

        this.Loaded += this.OnLoaded;
        this.PreviewKeyDown += this.OnPreviewKeyDown;
        QrOverlay.IsVisibleChanged += this.OnQrOverlayVisibleChanged;
    }

    /// <summary>
    /// Focusing the link is queued at Loaded priority so the overlay's layout can finish before the
    /// link takes focus.
    /// </summary>
    private void OnQrOverlayVisibleChanged(object sender, DependencyPropertyChangedEventArgs e) {
        if (QrOverlay.IsVisible) {
            // Tell screen readers the image content has appeared
            QrImage.RaiseLiveRegionChanged();

            // Move focus to the mobile app link when QR overlay opens
            this.Dispatcher.BeginInvoke(() => MobileAppLink.Focus(), System.Windows.Threading.DispatcherPriority.Loaded);
        }
        else if (MobileAppCard.IsVisible) {
            // QR overlay closed — restore focus to the mobile app card
            MobileAppCard.Focus();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e) {
        if (this.DataContext is WhatsNewDialogViewModel viewModel) {
            viewModel.CloseAction = this.Close;
            viewModel.PropertyChanged += this.OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e) {
        // Each CurrentTitle change notification moves focus to the title.
        if (e.PropertyName == nameof(WhatsNewDialogViewModel.CurrentTitle)) {
            PageTitle.Focus();
        }
    }

    private void OnPreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e) {
        if (e.Key == System.Windows.Input.Key.Escape) {
            // Escape is consumed only while the QR preview is enlarged; otherwise it passes on to
            // other handlers.
            if (DataContext is WhatsNewDialogViewModel viewModel && viewModel.IsQrEnlarged) {
                viewModel.ToggleQrPreviewCommand.Execute(null);
                e.Handled = true;
            }
        }
    }
}
