namespace EvriLix.FileExplorer.Messages
{
    public class BackToExplorerMessage
    {
        /// <summary>
        /// Carries no data; the message type alone is the signal.
        /// </summary>
        public BackToExplorerMessage()
        {
        }
    }
}
