/*
 * Exposes a revoke-requested flag next to a ReaderWriterLockSlim, the shared state used to
 * coordinate revocation.
 */
namespace EvriLix.Shared.Contracts.COM;

public interface IComRevokeLock
{
    public bool IsRevokeRequested { get; }

    public ReaderWriterLockSlim RevokeLock { get; }
}
