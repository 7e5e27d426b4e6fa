/*
 * A content host whose notification type defaults to Warning and which calls
 * RaiseLiveRegionChanged each time it becomes visible, so hiding and then showing it again repeats
 * the call.
 */
using System.Windows;
using System.Windows.Controls;
using EvriLix.UI.Core.Extensions;

namespace EvriLix.UI.Core;

public class DialogNotification : ContentControl
{
    public static readonly DependencyProperty DialogNotificationTypeProperty = DependencyProperty.RegisterAttached(
        nameof(DialogNotificationType),
        typeof(DialogNotificationType),
        typeof(DialogNotification),
        new UIPropertyMetadata(DialogNotificationType.Warning));

    public DialogNotification()
    {
        IsVisibleChanged += OnIsVisibleChanged;
    }

    private void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
        // IsVisible already holds the new value when this handler runs, so the call happens only
        // on a hidden-to-visible change and becoming hidden does nothing.
        if (IsVisible)
        {
            this.RaiseLiveRegionChanged();
        }
    }

    public DialogNotificationType DialogNotificationType
    {
        get => (DialogNotificationType)GetValue(DialogNotificationTypeProperty);
        set => SetValue(DialogNotificationTypeProperty, value);
    }
}
