/*
 * Exposes one shared RoutedCommand; bound handlers, not this class, do the locking.
 */
using System.Windows.Input;

namespace EvriLix.UIControls.Commands
{
    public static class LockerCommands
    {
        public static RoutedCommand LockWindowCommand = new RoutedCommand();
    }
}
