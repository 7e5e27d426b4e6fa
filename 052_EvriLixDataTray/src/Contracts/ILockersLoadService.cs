using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts;

/// <summary>
/// Loads the local and cloud lockers once the key chain is unlocked; AreLockersLoaded stays true until ClearStatus.
/// </summary>
public interface ILockersLoadService
{
    bool AreLockersLoaded { get; }

    Task LoadLockers();

    void ClearStatus();
}
