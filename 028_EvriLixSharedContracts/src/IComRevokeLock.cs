using System.Threading;

namespace EvriLix.Shared.Contracts;

/// <summary>
/// Minimal interface to access the COM 'revoke' flag. This COM flag is used to prevent activating registered classes after the GUI shutdown.
/// </summary>
public interface IComRevokeLock
{
    /// <summary>
    /// Once set, registered classes must not be activated, since the GUI has shut down.
    /// </summary>
    bool IsRevokeRequested { get; }

    /// <summary>
    /// Take this lock around activation and revocation so the two never overlap.
    /// </summary>
    ReaderWriterLockSlim RevokeLock { get; }
}
