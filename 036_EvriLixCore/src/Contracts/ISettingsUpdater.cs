/*
 * Reads and adds storage values by key; adding updates remotely by default unless updateRemotely
 * is false.
 */
using System.Threading.Tasks;
using EvriLix.Core.Functional;
using EvriLix.Data.Models;

namespace EvriLix.Core.Contracts
{
    public interface ISettingsUpdater
    {
        Task<Result<StorageValue>> GetStorageValue(string key);
        Task<Result> AddStorageValue(string key, string value, bool updateRemotely = true);
        void AddPushSettingsTask();
        void ClearStorageValues();
    }
}
