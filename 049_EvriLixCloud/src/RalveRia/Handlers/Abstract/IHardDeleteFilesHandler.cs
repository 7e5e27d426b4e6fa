/*
 * Declares how files are permanently deleted by cloud id within one locker, returning a result.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IHardDeleteFilesHandler
    {
        Task<RalveRiaHardDeleteFilesResult> HardDeleteFiles(Guid lockerId, Guid[] cloudIds);
    }
}
