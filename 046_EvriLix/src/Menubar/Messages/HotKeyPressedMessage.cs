/*
 * Carries a pressed key and its modifier keys as one message; the constructor sets both public
 * fields.
 */
using System.Windows.Input;

namespace EvriLix.MenuBar.Messages {
    public class HotKeyPressedMessage {
        public Key PressedKey;
        public ModifierKeys PressedModifier;

        public HotKeyPressedMessage(Key pressedKey, ModifierKeys pressedModifier) {
            PressedKey = pressedKey;
            PressedModifier = pressedModifier;
        }
    }
}
