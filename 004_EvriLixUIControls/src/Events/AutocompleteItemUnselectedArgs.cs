/*
 * Routed event data carrying the unselected autocomplete entry; unlike the selection counterpart,
 * it has no share type.
 */
using System.Windows;

#nullable enable

namespace EvriLix.UIControls.Events
{
    public class AutocompleteItemUnselectedArgs : RoutedEventArgs
    {
        public string? SelectedItem { get; set; }

        public AutocompleteItemUnselectedArgs(RoutedEvent routedEvent, string selectedItem) : base(routedEvent)
        {
            SelectedItem = selectedItem;
        }
    }
}
