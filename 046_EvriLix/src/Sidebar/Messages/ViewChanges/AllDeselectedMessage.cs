namespace EvriLix.Sidebar.Messages.ViewChanges
{
    /// <summary>
    /// ClosePopup says whether deselecting everything should also close the open popup.
    /// </summary>
    public class AllDeselectedMessage
    {
        public bool ClosePopup { get; set; }

        public AllDeselectedMessage(bool closePopup)
        {
            ClosePopup = closePopup;
        }
    }
}
