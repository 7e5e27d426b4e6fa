/*
 * Names two failures: an item already exists, or it does not exist.
 */
namespace EvriLix.FileSystem.Structure
{
    public enum FileStructureFailureType
    {
        AlreadyExists,
        DoesNotExist,
    }
}
