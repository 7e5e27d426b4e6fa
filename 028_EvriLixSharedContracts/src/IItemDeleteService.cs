/*
 * Declares asynchronous deletion of a single locker.
 */
using EvriLix.Shared.Data;

namespace EvriLix.Shared.Contracts;

public interface IItemDeleteService
{
    Task DeleteLocker(Locker locker);
}
