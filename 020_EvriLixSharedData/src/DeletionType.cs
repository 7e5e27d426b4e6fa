/*
 * Deletion kinds: Soft is 0 and Hard is 1.
 */
namespace EvriLix.Shared.Data
{
    public enum DeletionType
    {
        Soft,
        Hard
    }
}
