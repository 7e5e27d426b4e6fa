using System.Threading;
using EvriLix.Shared.Contracts;

namespace EvriLix.COM;

/// <summary>
/// The app's shell objects for the connected sync root. No file holds a shell handler class of
/// the app's own to serve (the thumbnail factory only asks the shell for its handlers), so
/// there are no class objects or registry entries to create: this keeps only the revoke state
/// under the lock that activation and revocation take.
/// </summary>
internal sealed class NoOpComRegistrar : IComRegistrar
{
    public bool IsRevokeRequested { get; private set; }

    public ReaderWriterLockSlim RevokeLock { get; } = new();

    public void CreateObjects() => SetRevokeRequested(false);

    public void RevokeObjects() => SetRevokeRequested(true);

    public void CreateRegistryEntries()
    {
    }

    private void SetRevokeRequested(bool value)
    {
        RevokeLock.EnterWriteLock();
        try
        {
            IsRevokeRequested = value;
        }
        finally
        {
            RevokeLock.ExitWriteLock();
        }
    }

    public void Dispose()
    {
        RevokeObjects();
        RevokeLock.Dispose();
    }
}
