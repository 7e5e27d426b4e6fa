/*
 * Contract for deleting a cloud locker by its id, returning a RalveRiaResult.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract {
    public interface IDeleteLockerHandler {
        Task<RalveRiaResult> DeleteLocker(Guid lockerId);
    }
}
