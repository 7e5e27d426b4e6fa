/*
 * Contract for syncing a locker by id and for reverting read-only contents for an explicit file
 * array.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    public interface ILockerSyncCommandHandler
    {
        Task<RalveRiaSyncResult> SyncLockerContents(Guid lockerId);
        /// <summary>
        /// Both methods return RalveRiaSyncResult; only this one is limited to the given files.
        /// </summary>
        Task<RalveRiaSyncResult> RevertReadOnlyLockerContents(Guid lockerId, RalveRiaFileInfo[] files);
    }
}
