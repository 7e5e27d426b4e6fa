/*
 * Autocomplete suggestion with a name, member count and share type. Only IsVisible raises change
 * notification, and it defaults to true.
 */
using Caliburn.Micro;
using EvriLix.Data.Enums;

namespace EvriLix.ShareUI.Models;

public class AutocompleteListItem : PropertyChangedBase
{
    public AutocompleteListItem() { }
    
    public string Name { get; set; } = null!;
    public int MembersCount { get; set; }
    public ShareType ShareType { get; set; }
    
    private bool _isVisible = true;
    public bool IsVisible
    {
        get { return _isVisible; }
        set { Set(ref _isVisible, value); }
    }
}
