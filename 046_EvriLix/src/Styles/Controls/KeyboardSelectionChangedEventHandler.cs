/*
 * Handler signature for keyboard selection changes, taking the sender and
 * KeyboardSelectionChangedEventArgs.
 */
using System.Windows;

namespace EvriLix.Styles.Controls
{
    internal delegate void KeyboardSelectionChangedEventHandler(
        object sender,
        KeyboardSelectionChangedEventArgs e
    );
}
