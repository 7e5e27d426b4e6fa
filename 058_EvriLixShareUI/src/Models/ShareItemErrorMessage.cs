/*
 * Error text and tooltip for a share entry. The popup icon shows only when TooltipText is
 * non-empty.
 */
namespace EvriLix.ShareUI.Models;

public class ShareItemErrorMessage
{
    public bool IsPopupIconVisible => TooltipText.Length > 0;

    public string Text { get; set; } = string.Empty;
    public string TooltipText { get; set; } = string.Empty;
    public bool IsWarning { get; set; } 
}
