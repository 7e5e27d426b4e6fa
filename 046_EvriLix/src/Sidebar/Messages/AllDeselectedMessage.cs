/*
 * Message carrying one settable flag saying whether everything is deselected.
 */
namespace EvriLix.Sidebar.Messages
{
    public class AllDeselectedMessage
    {
        public bool IsDeselected { get; set; }

        public AllDeselectedMessage(bool isDeselected)
        {
            IsDeselected = isDeselected;
        }
    }
}
