/*
 * Message with one settable flag telling whether a file conflict exists.
 */
namespace EvriLix.Data.Client.Messages;

public class FileConflictStatusUpdateMessage
{
    public bool IsFileConflictDetected { get; set; }
}
