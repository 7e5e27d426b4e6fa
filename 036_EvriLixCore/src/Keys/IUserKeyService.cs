/*
 * Declares async key chain calls: load one by keypair Guid or fetch the remote chain as a
 * UserKeyChain Result, and create or update from an UnlockedKeyChain.
 */
using System;
using System.Threading.Tasks;

using EvriLix.Core.Functional;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Core.Keys
{
    public interface IUserKeyService
    {
        Task<Result<UserKeyChain>> Load(Guid keypairId);
        Task<Result<UserKeyChain>> GetRemoteKeyChain();
        Task<Result> Create(UnlockedKeyChain keys);
        Task<Result> UpdateKeys(UnlockedKeyChain keys);
    }
}
