/*
 * Conflict handling choices; None is 0, so it is the default.
 */
namespace EvriLix.Shared.Data
{
    public enum ConflictResolutionStrategy
    {
        None,
        KeepBoth
    }
}
