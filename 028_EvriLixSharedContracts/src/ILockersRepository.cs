/*
 * Loads lockers, optionally forcing a reload, keeps them cached for synchronous lookups, and
 * streams each cache update.
 */
using System.Diagnostics.CodeAnalysis;
using EvriLix.Shared.Data;
using R3;

namespace EvriLix.Shared.Contracts;

public interface ILockersRepository
{
    Observable<Locker[]> LockersCacheUpdatedObservable { get; }

    Task<Locker[]> GetLockers(bool forceReload = false);

    Locker[] GetCachedLockers();

    bool TryGetCachedLocker(Guid lockerId, [NotNullWhen(true)] out Locker? locker);
}
