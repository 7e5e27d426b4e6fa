/*
 * Memberless message type whose only content is the type itself.
 */
namespace EvriLix.FileExplorer.Messages
{
    public class FileImportBatchFinishedMessage
    {
    }
}
