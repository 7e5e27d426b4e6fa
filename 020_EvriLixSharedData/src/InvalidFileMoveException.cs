/*
 * Sync-engine exception with a fixed message rejecting the target directory.
 */
namespace EvriLix.Shared.Data;

public class InvalidFileMoveException : SyncEngineException
{
    public InvalidFileMoveException() : base("File can't be moved to this directory")
    {
    }
}
