/*
 * Keeps a countable collection of locker ids marked as corrupted, with lookup and clearing.
 */
using System;

namespace EvriLix.Shared.Contracts
{
    public interface ICorruptedLockersManager
    {
        int Count { get; }

        void Add(Guid lockerId);

        bool IsCorrupted(Guid lockerId);

        void Clear();
    }
}
