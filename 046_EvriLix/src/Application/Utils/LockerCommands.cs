/*
 * Holds one static routed command, LockWindowCommand, for WPF command bindings.
 */
using System.Windows.Input;

namespace EvriLix.Application.Utils
{
    public static class LockerCommands
    {
        public static RoutedCommand LockWindowCommand = new RoutedCommand();
    }
}
