using System;
using EvriLix.Core.Functional;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Core.Keys
{
    /// <summary>
    /// The user's key chains kept on this machine, one file a key chain (Infrastructure's LocalUserKeyService).
    /// </summary>
    public interface ILocalUserKeyService
    {
        Result<UserKeyChain> Load(Guid keychainGuid);

        Result Store(UserKeyChain keyPair);
    }
}
