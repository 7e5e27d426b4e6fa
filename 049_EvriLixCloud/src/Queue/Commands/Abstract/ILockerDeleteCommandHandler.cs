/*
 * Contract for deleting a locker, given the Locker itself, with the outcome returned as a Result.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Cloud.Queue.Commands.Abstract
{
    public interface ILockerDeleteCommandHandler
    {
        Task<Result> DeleteLocker(Locker locker);
    }
}
