/*
 * Creates a locker container in a destination folder, or restores one from a Locker and an item
 * given by Guid or by container keys, optionally overwriting. AddLockerIcon takes a directory
 * path.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Config;
using EvriLix.Data.Lockers;
using EvriLix.FileSystem.Shared.Structure;

namespace EvriLix.FileSystem.Shared.LockerCreation;

public interface ILockerContainerCreator
{
    void AddLockerIcon(string directory);

    Task<Result<LockerCreateResult>> Create(Folder destination);

    Task<Result<LockerCreateResult>> Restore(Locker locker, Guid itemGuid, bool overwrite = false);

    Task<Result<LockerCreateResult>> Restore(Locker locker, ItemContainerKeys item, bool overwrite = false);
}
