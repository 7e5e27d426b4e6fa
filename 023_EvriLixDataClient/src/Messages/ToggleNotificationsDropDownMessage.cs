/*
 * Carries one settable flag for whether the dropdown is active.
 */
namespace EvriLix.Data.Client.Messages
{
    public class ToggleNotificationsDropDownMessage
    {
        public bool IsDropdownActive { get; set; }
    }
}
