/*
 * Adds an IsLoading flag to a button, registered as an attached property so other elements can
 * carry it too; it defaults to false and has no change handler.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

public class ExtendedButton : Button
{
    public static readonly DependencyProperty IsLoadingProperty = DependencyProperty.RegisterAttached(
        nameof(IsLoading),
        typeof(bool),
        typeof(ExtendedButton),
        new UIPropertyMetadata(false)
    );

    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
}
