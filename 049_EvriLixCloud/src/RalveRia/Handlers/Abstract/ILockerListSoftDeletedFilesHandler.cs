/*
 * Contract for listing a locker's soft-deleted files under a relative path, optionally recursing,
 * as one result object.
 */
using System.Threading.Tasks;
using EvriLix.Core.Communication.Models;
using EvriLix.Data.Lockers;
using EvriLix.Data.Models.Cloud;


namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface ILockerListSoftDeletedFilesHandler
    {
        Task<RalveRiaLockerListSoftDeletedFilesResult> LockerListSoftDeletedFiles(Locker locker, string relativePath, bool recursive);
    }
}
