/*
 * Lists eight operation kinds. None comes after SafeDelete, so the default value is Move.
 */
namespace EvriLix.FileSystem.Operations
{
    public enum FileSystemOperationType
    {
        Move,
        Copy,
        Create,
        Rename,
        Delete,
        SafeDelete,
        None,
        Cloud,
    }
}
