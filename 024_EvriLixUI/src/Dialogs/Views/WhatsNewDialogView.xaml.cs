/*
 * Code-behind for a what's-new window that connects to its view model once loaded. The view model
 * receives the window's Close method, and each title change moves focus to the page title. When
 * the QR overlay appears, a live-region change is raised, and pressing Enter while the QR image is
 * enlarged toggles that preview.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using EvriLix.UI.Core.Extensions;
using EvriLix.UI.Dialogs.ViewModels;

namespace EvriLix.UI.Dialogs.Views;

public partial class WhatsNewDialogView : Window
{
    public WhatsNewDialogView()
    {
        InitializeComponent();
        Loaded += OnLoaded;
        PreviewKeyDown += OnPreviewKeyDown;
        QrOverlay.IsVisibleChanged += OnQrOverlayVisibleChanged;
    }

    private void OnQrOverlayVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        if (QrOverlay.IsVisible)
        {
            QrImage.RaiseLiveRegionChanged();
        }
    }

    private void OnLoaded(object sender, RoutedEventArgs e)
    {
        // If DataContext is not this view model at load time, no close action or focus hook is
        // attached.
        if (DataContext is WhatsNewDialogViewModel viewModel)
        {
            viewModel.CloseAction = Close;
            viewModel.PropertyChanged += OnViewModelPropertyChanged;
        }
    }

    private void OnViewModelPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        if (e.PropertyName == nameof(WhatsNewDialogViewModel.CurrentTitle))
        {
            PageTitle.Focus();
        }
    }

    private void OnPreviewKeyDown(object sender, KeyEventArgs e)
    {
        if (e.Key == Key.Enter)
        {
            if (DataContext is WhatsNewDialogViewModel viewModel && viewModel.IsQrEnlarged)
            {
                viewModel.ToggleQrPreviewCommand.Execute(null);
                // Marking the event handled stops Enter from also reaching the focused control.
                e.Handled = true;
            }
        }
    }
}
