/*
 * Fetches the index key pair over gRPC and hands it back as a SecureKeyPair. The raw key byte
 * arrays it received are zeroed afterwards, whether the conversion succeeds or throws.
 */
using EvriLix.Core.Functional.Cryptography;
using EvriLix.Shared.Data;
using EvriLix.Services.Index.Contracts;
using EvriLix.SystemBase.Utils;
using System.Threading.Tasks;
using EvriLix.Core.Contracts.FilesIndex;
using static EvriLix.SystemBase.Utils.Scope;
using static EvriLix.SystemBase.Utils.AppUsing;
using static Melranex.SecureData.SecureByteArray;

namespace EvriLix.Services.Index.Services {
    [AppScope(Local, isTrusted: true, useType: External)]
    public class IndexKeysService : IIndexKeysService {
        private readonly IIndexKeysGrpcService _indexKeysGrpcService;

        public IndexKeysService(IIndexKeysGrpcService indexKeysGrpcService) {
            _indexKeysGrpcService = indexKeysGrpcService;
        }

        /// <summary>
        /// Zeroing happens in the finally block, so the raw keys are wiped even when building the
        /// SecureKeyPair fails.
        /// </summary>
        public async Task<SecureKeyPair> GetIndexKeyPair() {
            EvriLix.Data.Models.IndexKeyPair indexKeyPair = null;
            try {
                indexKeyPair = await _indexKeysGrpcService.GetIndexKeyPair();
                return SecureKeyPair.CreateAndDisposeSource(indexKeyPair.PublicKey, indexKeyPair.PrivateKey);
            } finally {
                // If the gRPC call throws, indexKeyPair stays null, and the null-conditional
                // operator passes null instead of throwing a second exception that would hide the
                // first.
                Zero(indexKeyPair?.PublicKey);
                Zero(indexKeyPair?.PrivateKey);
            }
        }
    }
}
