namespace EvriLix.ProgressBar.Messages
{
    /// <summary>
    /// Sent when ProgressBarDialogViewModel closes.
    /// </summary>
    public class ProgressBarDialogClosed
    {
        // Empty Message class
    }
}
