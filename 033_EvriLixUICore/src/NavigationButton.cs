/*
 * Extends the WPF Button with four dependency properties: left and right images, and the
 * visibility of a notification element and of a right badge. Each CLR property only wraps GetValue
 * and SetValue, so values can come from bindings, styles or triggers through the property system.
 * The class itself never reads them, so their effect comes from whatever template binds to them.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EvriLix.UI.Core;

public class NavigationButton : Button
{
    /// <summary>
    /// Both icon properties default to null, so no image is set until one is assigned or bound.
    /// </summary>
    public static readonly DependencyProperty LeftIconProperty = DependencyProperty.Register(
        nameof(LeftIcon),
        typeof(ImageSource),
        typeof(NavigationButton),
        new UIPropertyMetadata(null)
    );

    public static readonly DependencyProperty RightIconProperty = DependencyProperty.Register(
        nameof(RightIcon),
        typeof(ImageSource),
        typeof(NavigationButton),
        new UIPropertyMetadata(null)
    );

    /// <summary>
    /// Defaults to Hidden, so an element bound to it keeps its layout space while invisible, unlike
    /// the right badge.
    /// </summary>
    public static readonly DependencyProperty NotificationVisibilityProperty =
        DependencyProperty.Register(
            nameof(NotificationVisibility),
            typeof(Visibility),
            typeof(NavigationButton),
            new UIPropertyMetadata(Visibility.Hidden)
        );

    /// <summary>
    /// Defaults to Collapsed, so a bound badge takes no space until it is shown.
    /// </summary>
    public static readonly DependencyProperty RightBadgeVisibilityProperty =
        DependencyProperty.Register(
            nameof(RightBadgeVisibility),
            typeof(Visibility),
            typeof(NavigationButton),
            new UIPropertyMetadata(Visibility.Collapsed)
        );

    public ImageSource LeftIcon
    {
        get => (ImageSource)GetValue(LeftIconProperty);
        set => SetValue(LeftIconProperty, value);
    }

    public ImageSource RightIcon
    {
        get => (ImageSource)GetValue(RightIconProperty);
        set => SetValue(RightIconProperty, value);
    }

    public Visibility NotificationVisibility
    {
        get => (Visibility)GetValue(NotificationVisibilityProperty);
        set => SetValue(NotificationVisibilityProperty, value);
    }

    public Visibility RightBadgeVisibility
    {
        get => (Visibility)GetValue(RightBadgeVisibilityProperty);
        set => SetValue(RightBadgeVisibilityProperty, value);
    }
}
