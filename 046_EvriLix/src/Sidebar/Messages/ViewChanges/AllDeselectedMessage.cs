/*
 * Carries two flags, ClosePopup and UpdateStatus, and both are true unless the constructor is
 * given other values.
 */
namespace EvriLix.Sidebar.Messages.ViewChanges
{
    public class AllDeselectedMessage
    {
        public bool ClosePopup { get; set; }
        public bool UpdateStatus { get; set; }

        public AllDeselectedMessage(bool closePopup = true, bool updateStatus = true)
        {
            ClosePopup = closePopup;
            UpdateStatus = updateStatus;
        }
    }
}
