/*
 * Loads lockers asynchronously, with an option to force a reload. It also reads them synchronously
 * from a cache whose updates arrive as locker arrays on an observable.
 */
using System.Diagnostics.CodeAnalysis;

using EvriLix.Shared.Data;
using EvriLix.Shared.Data.Models;
using R3;

namespace EvriLix.Shared.Contracts.VaultManager;

public interface ILockersRepository
{
    Observable<Locker[]> LockersCacheUpdatedObservable { get; }

    Task<Locker[]> GetLockers(bool forceReload = false);

    Locker[] GetCachedLockers();

    /// <summary>
    /// With NotNullWhen(true), callers can use locker without a null check once this returns true.
    /// </summary>
    bool TryGetCachedLocker(Guid lockerId, [NotNullWhen(true)] out Locker? locker);
}
