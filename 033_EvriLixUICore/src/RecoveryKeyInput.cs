/*
 * A read-only display of a recovery key that copies the key to the clipboard on a text click or a
 * button press. Each copy reopens a tooltip popup with a success or busy message and schedules it
 * to close one second later. The single _timer field holds the pending close, so a new copy
 * cancels the previous schedule before starting its own.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using EvriLix.Resources;
using R3;

namespace EvriLix.UI.Core;

public partial class RecoveryKeyInput
{
    public static readonly DependencyProperty ExportToPdfCommandProperty =
        DependencyProperty.RegisterAttached(
            nameof(ExportToPdfCommand),
            typeof(ICommand),
            typeof(RecoveryKeyInput),
            new UIPropertyMetadata(null));

    public static readonly DependencyProperty RecoveryKeyProperty =
        DependencyProperty.RegisterAttached(
            nameof(RecoveryKey),
            typeof(string),
            typeof(RecoveryKeyInput),
            new UIPropertyMetadata(""));

    public static readonly DependencyProperty UseDownloadButtonProperty =
        DependencyProperty.RegisterAttached(
            nameof(UseDownloadButton),
            typeof(bool),
            typeof(RecoveryKeyInput),
            new PropertyMetadata(false));

    private IDisposable? _timer;

    public RecoveryKeyInput()
    {
        this.InitializeComponent();

        // Bindings inside the template resolve against this control's properties, while the
        // control's inherited DataContext stays free for outside bindings.
        RecoveryKeyInputRoot.DataContext = this;
    }

    public ICommand ExportToPdfCommand
    {
        get => (ICommand)GetValue(ExportToPdfCommandProperty);
        set => SetValue(ExportToPdfCommandProperty, value);
    }

    public string RecoveryKey
    {
        get => (string)GetValue(RecoveryKeyProperty);
        set => SetValue(RecoveryKeyProperty, value);
    }

    public bool UseDownloadButton
    {
        get => (bool)GetValue(UseDownloadButtonProperty);
        set => SetValue(UseDownloadButtonProperty, value);
    }

    private async void TextBlock_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e) => await CopyKey();

    private async void ButtonBase_OnClick(object sender, RoutedEventArgs e) => await CopyKey();

    private async Task CopyKey()
    {
        // Closing the popup first makes reopening it below visibly restart the tooltip even if it
        // was already open.
        TooltipPopup.IsOpen = false;
        bool success = await ClipboardWriter.TrySetText(RecoveryKey);
        // A false result from TrySetText selects the busy message instead of the copied message.
        TooltipContent.Content = success
            ? Translations.CopiedTooltip
            : Translations.ClipboardBusyTooltip;
        TooltipPopup.IsOpen = true;

        // Disposing the previous subscription cancels its pending close. Without this, two copies
        // half a second apart would close the second tooltip after only half a second.
        _timer?.Dispose();
        // The timer callback does not run on the UI thread, so closing the popup goes through
        // Dispatcher.Invoke.
        _timer =
            Observable
                .Timer(TimeSpan.FromSeconds(1))
                .Subscribe(_ => Dispatcher
                    .Invoke(() => TooltipPopup.IsOpen = false));
    }
}
