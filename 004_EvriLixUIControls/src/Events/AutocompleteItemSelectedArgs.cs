/*
 * Routed event data carrying the chosen autocomplete entry and its share type. The routed event is
 * handed to the base so the event can travel the element tree.
 */
using EvriLix.Data.Enums;
using System;
using System.Windows;

#nullable enable

namespace EvriLix.UIControls.Events
{
    public class AutocompleteItemSelectedArgs : RoutedEventArgs
    {
        public String? SelectedItem { get; set; }
        public ShareType ShareType { get; set; }
        public AutocompleteItemSelectedArgs(RoutedEvent routedEvent, string selectedItem, ShareType shareType) : base(routedEvent)
        {
            SelectedItem = selectedItem;
            ShareType = shareType;
        }
    }
}
