/*
 * Loads an index key pair from settings storage under "index_keys", deserializing it from JSON,
 * or, when none is stored, generates one with MySodium, saves it as JSON under that key and
 * returns it.
 */
using System;
using Melranex.Communication.Ipc.Annotations;
using EvriLix.Core.Contracts.FilesIndex;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Sodium;
using EvriLix.Core.Contracts;
using EvriLix.Core.Crypto;
using EvriLix.Data.Models;
using EvriLix.Logging;
using EvriLix.Logging.Enums;
using EvriLix.Logging.Interfaces;

namespace EvriLix.FileSystem.Shared.Services.FilesIndex
{
    public class IndexKeysService : IGrpcService<IIndexKeysService>, IIndexKeysService
    {
        private readonly ISettingsUpdater _settingsUpdater;
        private readonly IMelranexLogger _logger = MelranexLoggerInitializer.GetInstance();

        public IndexKeysService(ISettingsUpdater settingsUpdater)
        {
            _settingsUpdater = settingsUpdater;
        }

        /// <summary>
        /// Any exception, including malformed stored JSON or a failed save, is logged and yields
        /// null rather than a fresh pair.
        /// </summary>
        public async Task<IndexKeyPair> GetIndexKeyPair()
        {
            try
            {
                var storedIndexKeys =
                    await _settingsUpdater.GetStorageValue("index_keys");
                // A failed read is treated like an absent or empty value, so both lead to key
                // generation.
                if (storedIndexKeys.Success && !string.IsNullOrEmpty(storedIndexKeys.Value?.Value))
                {
                    return JsonConvert.DeserializeObject<IndexKeyPair>(storedIndexKeys.Value!.Value);
                }

                return await CreateNewIndexKeyPair();
            }
            catch(Exception error)
            {
                _logger.Error("Failed to retrieve index keys", error);
            }

            return null;
        }

        private async Task<IndexKeyPair> CreateNewIndexKeyPair()
        {
            var indexKeys = MySodium.GeneratePublicKeyPair();

            var indexKeyPair = new IndexKeyPair(indexKeys.PrivateKey, indexKeys.PublicKey);
            var indexKeysString = JsonConvert.SerializeObject(indexKeyPair);

            // Saving before returning lets later calls read this same pair back instead of
            // generating another.
            await _settingsUpdater.AddStorageValue("index_keys", indexKeysString, true);

            return indexKeyPair;
        }
    }
}
