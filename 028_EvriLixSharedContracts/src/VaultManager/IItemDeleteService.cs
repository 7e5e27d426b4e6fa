/*
 * Deletes a Locker asynchronously through one method that takes the locker.
 */
using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;

namespace EvriLix.Shared.Contracts.VaultManager;

public interface IItemDeleteService
{
    Task DeleteLocker(Locker locker);
}
