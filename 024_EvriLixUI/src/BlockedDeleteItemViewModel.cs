/*
 * Holds the fixed title and reason text for one blocked-delete row.
 */
using EvriLix.UI.Core;

namespace EvriLix.UI;

public class BlockedDeleteItemViewModel(string title, string reasonText) : BaseViewModel
{
    public string Title { get; } = title;
    public string ReasonText { get; } = reasonText;
}
