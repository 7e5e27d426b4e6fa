/*
 * Raises a live-region change on the error text container when the view loads and each time it
 * becomes visible again, so the current error is re-announced.
 */
using System.Windows;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI.ErrorState.Views;

public partial class ErrorView
{
    public ErrorView()
    {
        InitializeComponent();
        Loaded += OnErrorShown;
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnErrorShown(object sender, RoutedEventArgs e)
    {
        ErrorTextContainer.RaiseLiveRegionChanged();
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (IsVisible)
        {
            ErrorTextContainer.RaiseLiveRegionChanged();
        }
    }
}
