/*
 * Contract for renaming a cloud locker by id, with the outcome returned as a Result.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    public interface ILockerCloudRenameCommandHandler
    {
        Task<Result> RenameCloudLocker(Guid lockerId, string newName);
    }
}
