/*
 * A WPF button that exposes an icon, title, description, badge text and trailing icon as
 * dependency properties for its template to bind. The icon can be assigned directly or named
 * through IconResourceKey. A change to IconResourceKey turns the key into a live resource
 * reference on Icon. Icon then follows that resource, for example when resource dictionaries are
 * swapped.
 */
using System.Windows;
using System.Windows.Media;

namespace EvriLix.UI.Core;

public class ActionListButton : System.Windows.Controls.Button
{
    public static readonly DependencyProperty IconProperty =
        DependencyProperty.Register(
            nameof(Icon),
            typeof(ImageSource),
            typeof(ActionListButton),
            new PropertyMetadata(null));

    public static readonly DependencyProperty TitleProperty =
        DependencyProperty.Register(
            nameof(Title),
            typeof(string),
            typeof(ActionListButton),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty DescriptionProperty =
        DependencyProperty.Register(
            nameof(Description),
            typeof(string),
            typeof(ActionListButton),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty BadgeTextProperty =
        DependencyProperty.Register(
            nameof(BadgeText),
            typeof(string),
            typeof(ActionListButton),
            new PropertyMetadata(string.Empty));

    public static readonly DependencyProperty TrailingIconProperty =
        DependencyProperty.Register(
            nameof(TrailingIcon),
            typeof(ImageSource),
            typeof(ActionListButton),
            new PropertyMetadata(null));

    /// <summary>
    /// The key is typed as object because resource keys need not be strings. The callback runs only
    /// when the key actually changes, so setting the same key again does nothing.
    /// </summary>
    public static readonly DependencyProperty IconResourceKeyProperty =
        DependencyProperty.Register(
            nameof(IconResourceKey),
            typeof(object),
            typeof(ActionListButton),
            new PropertyMetadata(null, OnIconResourceKeyChanged));

    public ImageSource? Icon
    {
        get => (ImageSource?)GetValue(IconProperty);
        set => SetValue(IconProperty, value);
    }

    public string Title
    {
        get => (string)GetValue(TitleProperty);
        set => SetValue(TitleProperty, value);
    }

    public string Description
    {
        get => (string)GetValue(DescriptionProperty);
        set => SetValue(DescriptionProperty, value);
    }

    public string BadgeText
    {
        get => (string)GetValue(BadgeTextProperty);
        set => SetValue(BadgeTextProperty, value);
    }

    public ImageSource? TrailingIcon
    {
        get => (ImageSource?)GetValue(TrailingIconProperty);
        set => SetValue(TrailingIconProperty, value);
    }

    public object? IconResourceKey
    {
        get => GetValue(IconResourceKeyProperty);
        set => SetValue(IconResourceKeyProperty, value);
    }

    private static void OnIconResourceKeyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
    {
        // Only ActionListButton registers this callback, so the pattern match is a guard and
        // should never fail.
        if (d is not ActionListButton button) return;

        if (e.NewValue is null)
        {
            // A null key removes Icon's local value. Icon then falls back to its null default or a
            // style value. This also discards an icon that was assigned directly through Icon.
            button.ClearValue(IconProperty);
        }
        else
        {
            // The resource reference is resolved through the normal resource lookup and is
            // re-evaluated whenever that resource changes. Assigning Icon directly later replaces
            // the reference, while IconResourceKey keeps its old value.
            button.SetResourceReference(IconProperty, e.NewValue);
        }
    }
}
