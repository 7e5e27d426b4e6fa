using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    /// <summary>
    /// Deletes a locker by id, returning an engine result.
    /// </summary>
    public interface IDeleteLockerHandler
    {
        Task<RalveRiaResult> DeleteLocker(Guid lockerId);
    }
}
