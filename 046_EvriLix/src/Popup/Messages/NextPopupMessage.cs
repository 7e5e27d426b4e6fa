namespace EvriLix.Popup.Messages
{
    /// <summary>
    /// Marker message with no data, asking for the next queued onboarding tip to be shown.
    /// </summary>
    public class NextPopupMessage
    {
    }
}
