/*
 * Maps a keychain received from the API onto UserKeyChain, and its JSON constructor forwards each
 * received field to the base type.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Infrastructure.Api.Contracts
{
    public class ApiKeyChain : UserKeyChain
    {
        /// <summary>
        /// Newtonsoft calls this constructor when deserializing. The base gets Guid.Empty as its
        /// first argument and null as its sixth, because these constructor parameters have no
        /// counterparts.
        /// </summary>
        [JsonConstructor]
        public ApiKeyChain(
            Guid guid,
            byte[] publicKey,
            EncryptedData encryptedPrivateKey,
            EncryptedData encryptedRecoveryKey,
            string dekInfo,
            bool active,
            DateTime updatedAt,
            string version)
            : base(
                Guid.Empty,
                guid,
                publicKey,
                encryptedPrivateKey,
                encryptedRecoveryKey,
                null,
                dekInfo,
                active,
                updatedAt,
                version)
        {
        }
    }
}
