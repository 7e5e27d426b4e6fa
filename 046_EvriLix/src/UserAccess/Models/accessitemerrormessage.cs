/*
 * Holds the error shown for an access entry. IsWarning marks errors that do not block sharing, and
 * the popup icon appears only when there is tooltip text.
 */
namespace EvriLix.UserAccess.Models
{
    public class AccessItemErrorMessage
    {
        public string Text { get; set; } = string.Empty;
        public string TooltipText { get; set; } = string.Empty;
        public bool IsPopupIconVisible => TooltipText.Length > 0;
        public bool IsWarning { get; set; }
    }
}
