/*
 * Key chain contract that Json.NET builds through the JsonConstructor. It matches the eight
 * parameters to JSON fields by name and passes them on to UserKeyChain, with Guid.Empty as the
 * first argument and null as the sixth, values that JSON never supplies.
 */
using System;
using Newtonsoft.Json;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;

namespace EvriLix.Api.Contracts.User
{
    public class ApiKeyChain : UserKeyChain
    {
        [JsonConstructor]
        public ApiKeyChain(Guid guid,
            byte[] publicKey,
            EncryptedData encryptedPrivateKey,
            EncryptedData encryptedRecoveryKey,
            string dekInfo,
            bool active,
            DateTime updatedAt,
            string version) : base(Guid.Empty,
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
