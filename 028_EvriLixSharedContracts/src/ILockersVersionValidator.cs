namespace EvriLix.Shared.Contracts;

/// <summary>
/// Checks whether content from the cloud &amp; locally match based on the timestamps.
/// </summary>
public interface ILockersVersionValidator
{
    /// <summary>
    /// Returns false when cloud and local timestamps disagree.
    /// </summary>
    Task<bool> AreLockerVersionsValid();
}
