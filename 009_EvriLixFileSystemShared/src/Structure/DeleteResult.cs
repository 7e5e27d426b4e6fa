/*
 * Outcome of a delete: success, failure, or an item that is read-only.
 */
namespace EvriLix.FileSystem.Shared.Structure
{
    public enum DeleteResult
    {
        Success, Fail, Readonly
    }
}
