/*
 * Sorts autocomplete items by Name with the inherited alphanumeric string comparison. Both
 * arguments must be AutocompleteListItem instances for the cast to succeed.
 */
using EvriLix.Core.Comparators;
using EvriLix.ShareUI.Models;

namespace EvriLix.ShareUI.Comparators;

public class AutocompleteListItemComparator : AlphaNumericComparer
{
    public override int Compare(object? x, object? y)
    {
        return CompareInternal((AutocompleteListItem)x!, (AutocompleteListItem)y!);
    }
    
    private int CompareInternal(AutocompleteListItem x, AutocompleteListItem y)
    {
        return Compare(x.Name, y.Name);
    }
}
