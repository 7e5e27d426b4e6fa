/*
 * Contract for offloading an explicit array of files in a locker, addressed by id, returning a
 * RalveRiaSyncResult.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Data.Contracts;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    public interface IOffloadFilesCommandHandler
    {
        Task<RalveRiaSyncResult> OffloadFiles(Guid lockerId,
            RalveRiaFileInfo[]     files);
    }
}
