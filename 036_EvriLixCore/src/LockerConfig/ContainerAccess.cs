/*
 * Bundles a container's keys with its locker and config model. CryptConfigVersion reads through to
 * the model, and Clear delegates to the keys' own Clear.
 */
using System;

using EvriLix.Data.Config;
using EvriLix.Data.Lockers;

namespace EvriLix.Core.LockerConfig
{
    [Serializable]
    public class ContainerAccess
    {
        public ContainerKeys Keys { get; }

        public Locker Locker { get; }

        public Config Model { get; }

        public int CryptConfigVersion => Model.CryptoConfigVersion;

        public ContainerAccess(ContainerKeys keys, Locker locker, Config model)
        {
            Keys = keys;
            Locker = locker;
            Model = model;
        }

        public void Clear() => Keys.Clear();
    }
}
