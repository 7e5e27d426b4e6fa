/*
 * Error screen code-behind that raises a live-region change on its error text when it loads and
 * each time it becomes visible.
 */
using EvriLix.UI.Core;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI;

public partial class ErrorView {
    public ErrorView() {
        this.InitializeComponent();
        this.Loaded += this.OnErrorShown;
        // This covers the view being shown again without a new Loaded event.
        this.IsVisibleChanged += this.OnIsVisibleChanged;
    }

    private void OnErrorShown(object sender, System.Windows.RoutedEventArgs e) {
        this.ErrorTextContainer.RaiseLiveRegionChanged();
    }

    private void OnIsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e) {
        if (this.IsVisible) {
            this.ErrorTextContainer.RaiseLiveRegionChanged();
        }
    }
}
