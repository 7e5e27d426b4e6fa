using System.Threading.Tasks;

namespace EvriLix.Data.Tray.Contracts.Communication;

/// <summary>
/// What the tray knows of the main app's process: whether it runs, holds its mutex, or is locked.
/// </summary>
public interface IMainAppInfoService
{
    Task<bool> IsAppLocked();

    bool IsAppMutexLocked();

    bool IsAppRunning();
}
