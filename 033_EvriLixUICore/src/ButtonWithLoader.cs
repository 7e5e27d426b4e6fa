/*
 * A button with an IsLoading flag that a template or style can react to, for example by showing a
 * spinner. The flag is read and written through the instance property.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.Core;

public class ButtonWithLoader : Button
{
    /// <summary>
    /// The property is registered as attached, but this class defines no static Get/Set accessors
    /// for it.
    /// </summary>
    public static readonly DependencyProperty IsLoadingProperty =
        DependencyProperty.RegisterAttached(
            "IsLoading",
            typeof(bool),
            typeof(ButtonWithLoader),
            new UIPropertyMetadata(false));


    public bool IsLoading
    {
        get => (bool)GetValue(IsLoadingProperty);
        set => SetValue(IsLoadingProperty, value);
    }
}
