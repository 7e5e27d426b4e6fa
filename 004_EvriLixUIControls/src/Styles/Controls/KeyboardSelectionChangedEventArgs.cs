using System.Windows;

#nullable enable

namespace EvriLix.UIControls.Styles.Controls
{
    /// <summary>
    /// Raised when a list's selection is moved with the keyboard.
    /// </summary>
    public class KeyboardSelectionChangedEventArgs : RoutedEventArgs
    {
    }
}
