/*
 * Three locker removals that each return a Result: cloud deletion by id, local deletion by id, and
 * removal from the list by path.
 */
using System;
using System.Threading.Tasks;
using EvriLix.Core.Functional;

namespace EvriLix.Core.Contracts {
    public interface ILockerDeleteService {
        Task<Result> DeleteLockerCloud(Guid lockerId);
        Task<Result> DeleteLockerLocally(Guid lockerId);
        Task<Result> RemoveLockerFromList(string path);
    }
}
