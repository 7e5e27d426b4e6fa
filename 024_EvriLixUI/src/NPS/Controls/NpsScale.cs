/*
 * Control exposing a nullable integer SelectedValue as a dependency property that templates and
 * bindings can set; it starts as null.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.NPS.Controls;

internal class NpsScale : Control
{
    public static readonly DependencyProperty SelectedValueProperty = DependencyProperty
        .Register(nameof(SelectedValue), typeof(int?), typeof(NpsScale),
            new PropertyMetadata(null));

    public int? SelectedValue
    {
        get => (int?) GetValue(SelectedValueProperty);
        set => SetValue(SelectedValueProperty, value);
    }
}
