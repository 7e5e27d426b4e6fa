/*
 * Keeps an in-memory set of locker IDs flagged as corrupted; adding an ID already present changes
 * nothing, so Count gives distinct lockers, and Clear empties the set.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.VaultManager.Services;

public class CorruptedLockersManager : ICorruptedLockersManager
{
    private readonly HashSet<Guid> _corruptedLockerIds = [];

    public int Count => _corruptedLockerIds.Count;

    public bool IsCorrupted(Guid lockerId) =>
        _corruptedLockerIds.Contains(lockerId);

    public void Add(Guid lockerId) =>
        _corruptedLockerIds.Add(lockerId);


    public void Clear() =>
        _corruptedLockerIds.Clear();
}
