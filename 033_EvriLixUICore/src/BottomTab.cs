/*
 * A Button subclass that adds three bindable values for a tab-style control: a notification flag
 * and an active flag, both false by default, and a text label with no default. None has a change
 * callback, so their effect depends on whatever template styles the control.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

public class BottomTab : Button
{
    public static readonly DependencyProperty IsNotificationVisibleProperty = DependencyProperty.Register(
        nameof(IsNotificationVisible),
        typeof(bool),
        typeof(BottomTab),
        new UIPropertyMetadata(false)
    );

    public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register(
        nameof(IsActive),
        typeof(bool),
        typeof(BottomTab),
        new UIPropertyMetadata(false)
    );

    public static readonly DependencyProperty LabelProperty = DependencyProperty.Register(
        nameof(Label),
        typeof(string),
        typeof(BottomTab)
    );

    static BottomTab()
    {
        // Points WPF at a style keyed by BottomTab, so the template that uses these properties
        // must come from such a style rather than from Button's.
        DefaultStyleKeyProperty.OverrideMetadata(typeof(BottomTab), new FrameworkPropertyMetadata(typeof(BottomTab)));
    }

    public bool IsNotificationVisible
    {
        get => (bool)GetValue(IsNotificationVisibleProperty);
        set => SetValue(IsNotificationVisibleProperty, value);
    }

    public bool IsActive
    {
        get => (bool)GetValue(IsActiveProperty);
        set => SetValue(IsActiveProperty, value);
    }

    public string Label
    {
        get => (string)GetValue(LabelProperty);
        set => SetValue(LabelProperty, value);
    }
}
