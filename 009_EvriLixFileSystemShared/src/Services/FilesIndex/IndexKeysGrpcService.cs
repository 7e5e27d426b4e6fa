/*
 * Supplies the index key pair over the IPC service interface. It reads the pair as JSON from
 * settings storage under index_keys. When the read fails or the stored value is empty, it
 * generates a new key pair with the sodium wrapper, stores it under the same key, and returns it.
 * Any exception during reading or creation is logged when a logger is present and yields null.
 */
using System;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts;
using EvriLix.Core.Contracts.FilesIndex;
using EvriLix.Core.Extensions;
using EvriLix.Core.Functional;
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Data.Models;
using EvriLix.Logging;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Services.FilesIndex
{
    public class IndexKeysGrpcService : IGrpcService<IIndexKeysGrpcService>, IGrpcServiceBuilder, IIndexKeysGrpcService
    {
        private readonly ISettingsUpdater _settingsUpdater;
        private readonly IMelranexLogger _logger;

        public IndexKeysGrpcService(ISettingsUpdater settingsUpdater)
        {
            _settingsUpdater = settingsUpdater;
        }

        public async Task<IndexKeyPair?> GetIndexKeyPair()
        {
            try
            {
                var indexKeyResult = await _settingsUpdater.GetStorageValue("index_keys");
                // The null-conditional chain covers a missing result value, and both a failed read
                // and an empty string lead to creating a new pair.
                if (!indexKeyResult.Success || string.IsNullOrEmpty(indexKeyResult?.Value?.Value))
                {
                    return await CreateNewIndexKeyPair();
                }

                var indexKeyPair = JsonConvert.DeserializeObject<IndexKeyPair>(indexKeyResult.Value.Value);
                // A stored JSON null deserializes to null, which this check rejects; that path
                // ends in the catch below and returns null instead of creating a new pair.
                indexKeyPair.NotNull(nameof(indexKeyPair));
                return indexKeyPair;
            }
            catch (Exception ex)
            {
                _logger?.Error("Failed to retrieve index keys", ex);
            }
            
            return null;
        }

        private async Task<IndexKeyPair?> CreateNewIndexKeyPair()
        {
            // The sodium pair is disposed when the method exits, after its keys have gone through
            // Copy() into the IndexKeyPair that is stored and returned.
            using var sodiumPair = MySodium.GeneratePublicKeyPair();
                
            var indexKeyPair = new IndexKeyPair(sodiumPair.PrivateKey.Copy(), sodiumPair.PublicKey.Copy());
            var value = JsonConvert.SerializeObject(indexKeyPair);
            await _settingsUpdater.AddStorageValue("index_keys", value, true);

            return indexKeyPair;
        }
    }
}
