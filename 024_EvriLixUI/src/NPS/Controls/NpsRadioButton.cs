/*
 * Radio button carrying a boolean IsTracked flag that defaults to false.
 */
using System.Windows;
using System.Windows.Controls;

namespace EvriLix.UI.NPS.Controls;

internal class NpsRadioButton : RadioButton
{
    /// <summary>
    /// Registered as an attached property, yet the wrapper below reads and writes it on this button
    /// itself.
    /// </summary>
    public static readonly DependencyProperty IsTrackedProperty =
        DependencyProperty.RegisterAttached(nameof(IsTracked), typeof(bool), typeof(NpsRadioButton), new UIPropertyMetadata(false));

    public bool IsTracked
    {
        get => (bool)GetValue(IsTrackedProperty);
        set => SetValue(IsTrackedProperty, value);
    }
}
