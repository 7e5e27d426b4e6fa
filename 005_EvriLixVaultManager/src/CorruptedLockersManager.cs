/*
 * Tracks in memory the ids of lockers flagged as corrupted; callers add ids, query single ids,
 * read the count and clear the whole set.
 */
using EvriLix.Shared.Contracts;

namespace EvriLix.VaultManager;

public class CorruptedLockersManager : ICorruptedLockersManager
{
    private readonly HashSet<Guid> _corruptedLockerIds = new HashSet<Guid>();

    public int Count => _corruptedLockerIds.Count;

    public bool IsCorrupted(Guid lockerId)
    {
        return _corruptedLockerIds.Contains(lockerId);
    }

    public void Add(Guid lockerId)
    {
        // HashSet ignores a repeated id, so adding one twice leaves Count unchanged.
        _corruptedLockerIds.Add(lockerId);
    }

    public void Clear()
    {
        _corruptedLockerIds.Clear();
    }
}
