/*
 * Contract for renaming a locker by id. It returns a RalveRiaResult rather than the Result used by
 * the command handler.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Cloud.RalveRia.Data;
using EvriLix.Core.Communication.Models;
using EvriLix.Core.Functional;
using EvriLix.Data.Models.Cloud;

namespace EvriLix.Cloud.RalveRia.Handlers.Abstract
{
    public interface IRenameLockerHandler
    {
        Task<RalveRiaResult> RenameLocker(Guid lockerId, string newLockerName);
    }
}
