using System;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Runs the engine checksum repair for talleto.
    /// </summary>
    public interface IFixLockerChecksumHandler
    {
        Task<RalveRiaResult> FixLockerChecksum(Guid lockerId);
    }
}
