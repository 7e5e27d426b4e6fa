/*
 * Lists delete outcomes: success, failure, or a read-only item.
 */
namespace EvriLix.FileSystem.Structure
{
    public enum DeleteResult
    {
        Success,
        Fail,
        Readonly,
    }
}
