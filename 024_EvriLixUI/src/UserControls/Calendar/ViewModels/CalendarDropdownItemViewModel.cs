/*
 * Immutable dropdown entry pairing a display name with a numeric value, used for months 1–12 and
 * for years; Description and the icon are always null.
 */
using System.Windows.Media;

namespace EvriLix.UI.UserControls.Calendar.ViewModels;

public class CalendarDropdownItemViewModel 
{
    public string DisplayName { get; }
    public string? Description { get; }
    public ImageSource? CustomIconResourceKey { get; }
    public int Value { get; }

    public CalendarDropdownItemViewModel(string displayName, int value)
    {
        this.DisplayName = displayName;
        this.Value = value;
        this.Description = null;
        this.CustomIconResourceKey = null;
    }
}
