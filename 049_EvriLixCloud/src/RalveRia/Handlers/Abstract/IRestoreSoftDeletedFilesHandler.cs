/*
 * Declares how soft-deleted files are restored by cloud id within one locker, returning a result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IRestoreSoftDeletedFilesHandler
    {
        Task<RalveRiaRestoreFilesResult> RestoreSoftDeletedFiles(Guid lockerId, Guid[] cloudIds);
    }
}
