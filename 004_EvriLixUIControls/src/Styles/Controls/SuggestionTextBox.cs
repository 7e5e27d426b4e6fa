/*
 * Declares the handler signature for keyboard selection changes; the sender may be null.
 */
using System.Windows;

#nullable enable

namespace EvriLix.UIControls.Styles.Controls
{
    internal delegate void KeyboardSelectionChangedEventHandler(object? sender, KeyboardSelectionChangedEventArgs e);
}
