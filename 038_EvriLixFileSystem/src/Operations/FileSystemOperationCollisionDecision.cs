/*
 * Lists the seven possible outcomes of a name collision during an operation.
 */
namespace EvriLix.FileSystem.Operations
{
    public enum FileSystemOperationCollisionDecision
    {
        Custom,
        Rename,
        Overwrite,
        Skip,
        Abort,
        Merge,
        Decide,
    }
}
