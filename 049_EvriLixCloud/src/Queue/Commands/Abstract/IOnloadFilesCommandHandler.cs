/*
 * Contract for onloading files; its signature mirrors OffloadFiles: a locker id and a file array
 * in, a RalveRiaSyncResult out.
 */
using System;
using System.Collections.Generic;
using EvriLix.Data.Contracts;
using System.Threading.Tasks;
using EvriLix.Data.Enums;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    public interface IOnloadFilesCommandHandler
    {
        Task<RalveRiaSyncResult> OnloadFiles(Guid lockerId,
            RalveRiaFileInfo[]     files);
    }
}
