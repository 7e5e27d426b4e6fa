/*
 * Saves and loads a user keychain as a BSON file named after the keychain's GUID in the app data
 * folder. The same KeychainCreateResolver is used for writing and reading. Each failure, including
 * a missing file on Load and any exception from file access or serialization, is returned as a
 * failed result carrying a message, not thrown.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using EvriLix.Api.Contracts;
using EvriLix.Core.Functional;
using EvriLix.Core.Keys;
using EvriLix.Data.Languages;
using EvriLix.Data;
using EvriLix.Data.Tray.Models;
using EvriLix.Infrastructure.Api.Contracts;
using EvriLix.SystemBase;
using EvriLix.SystemBase.Utils;

namespace EvriLix.Infrastructure.Keys
{
    [AppScope(Scope.PerLifetime)]
    public class LocalUserKeyService : ILocalUserKeyService
    {
        public Result<UserKeyChain> Load(Guid keychainGuid)
        {
            string filePath = GetFilePath(keychainGuid);
            if (!IO.FileExists(filePath))
            {
                // A keychain that was never stored fails with KeysAreNotStoredLocally before any
                // reading is tried.
                return Result.Fail<UserKeyChain>(Strings.KeysAreNotStoredLocally);
            }

            JsonSerializer serializer = new JsonSerializer { ContractResolver = new KeychainCreateResolver() };

            try
            {
                using (FileStream fs = IO.Open(filePath, FileMode.Open, FileAccess.Read))
                using (BsonDataReader reader = new BsonDataReader(fs))
                {
                    // The data is read as an ApiKeyChain and then cast to UserKeyChain for the
                    // result.
                    return Result.Ok((UserKeyChain)serializer.Deserialize<ApiKeyChain>(reader));
                }
            }
            catch (Exception e)
            {
                return Result.Fail<UserKeyChain>($"Failed to read local key storage: {e.Message}");
            }
        }

        public Result Store(UserKeyChain keyPair)
        {
            string filePath = GetFilePath(keyPair.Guid);
            JsonSerializer serializer = new JsonSerializer { ContractResolver = new KeychainCreateResolver() };

            try
            {
                using (FileStream fs = IO.Create(filePath))
                using (BsonDataWriter writer = new BsonDataWriter(fs))
                {
                    serializer.Serialize(writer, keyPair);
                }

                return Result.Ok();
            }
            catch (Exception e)
            {
                return Result.Fail($"Failed to save keys: {e.Message}");
            }
        }

        public static string GetFilePath(Guid keyPairGuid)
        {
            // For a given GUID the path is AppDataPath joined with "<guid>.key", so Store and Load
            // agree on the file for the same keychain.
            return IO.PathCombine(PathConstants.AppDataPath, keyPairGuid + ".key");
        }
    }
}
