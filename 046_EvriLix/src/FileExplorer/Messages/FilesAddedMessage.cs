/*
 * Signals that files were added; ForceReload defaults to false when omitted.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class FilesAddedMessage
    {
        public bool ForceReload { get; }

        public FilesAddedMessage(bool forceReload = false)
        {
            ForceReload = forceReload;
        }
    }
}
