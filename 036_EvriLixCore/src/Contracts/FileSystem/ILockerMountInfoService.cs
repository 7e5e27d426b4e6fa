/*
 * Declares IsMounted checks for a locker by container, path or Guid; the overloads with an out
 * parameter also hand back an ILockerContainer.
 */
using System;

using EvriLix.Data.Contracts;

namespace EvriLix.Core.Contracts.FileSystem
{
    public interface ILockerMountInfoService
    {
        bool IsMounted(ILockerContainer lockerContainer);
        bool IsMounted(string path, out ILockerContainer lockerContainer);
        bool IsMounted(string path);
        bool IsMounted(Guid lockerID, out ILockerContainer lockerContainer);
        bool IsMounted(Guid lockerID);
    }
}
