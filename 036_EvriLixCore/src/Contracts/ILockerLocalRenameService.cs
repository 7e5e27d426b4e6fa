/*
 * Renames a given locker locally to a new name and returns a Result.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.Contracts {
    public interface ILockerLocalRenameService {
        Task<Result> LocalRename(Locker locker, string newName);
    }
}
