using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts.VaultManager;

public interface IItemDeleteService
{
    /// <summary>
    /// Deletes the whole locker.
    /// </summary>
    Task DeleteLocker(Locker locker);
}
