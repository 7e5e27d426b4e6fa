/*
 * Fetches a file's encrypted thumbnail and returns it decrypted in a rewound memory stream. It
 * asks cloud storage for a download URL using the metadata's Url as the object id, streams it over
 * HTTP, and decrypts with the metadata's key, IV and tag. Missing metadata and any failure both
 * give Stream.Null.
 */
using System.Security.Cryptography;
using EvriLix.Encryption;
using EvriLix.Shared;
using EvriLix.Shared.Contracts;
using EvriLix.Shared.Data;

namespace EvriLix.Thumbnails
{
    internal class ThumbnailDownloadService : IThumbnailDownloadService
    {
        private readonly ICloudStorageService _cloudStorageService;
        private readonly DefaultHttpClient _httpClient;
        private readonly IExceptionHandler<ThumbnailDownloadService> _exceptionHandler;

        public ThumbnailDownloadService(ICloudStorageService cloudStorageService, DefaultHttpClient httpClient, IExceptionHandler<ThumbnailDownloadService> exceptionHandler)
        {
            _cloudStorageService = cloudStorageService;
            _httpClient = httpClient;
            _exceptionHandler = exceptionHandler;
        }

        public async Task<Stream> DownloadThumbnail(FileTreeFile node, CancellationToken cancellationToken = default)
        {
            // Callers such as ThumbnailRetriever compare the result by reference with Stream.Null,
            // so this exact instance signals "no thumbnail".
            if (node.ThumbnailMetadata == null)
            {
                return Stream.Null;
            }
            
            var thumbnailMetadata = node.ThumbnailMetadata;
            
            try
            {
                var id = thumbnailMetadata.Url;
                // One id is requested, and Single throws unless exactly one URL comes back; that
                // exception is caught below.
                var thumbnailUrl = await _cloudStorageService.GetUrlsForFilesDownload(new[] { id }, cancellationToken: cancellationToken);
                await using var downloadStream = await _httpClient.GetStreamAsync(thumbnailUrl.Single().Url, cancellationToken);
                
                await using var cryptoStream = OpenSslAesStream.GetDecryptor(
                    downloadStream,
                    CryptoStreamMode.Read,
                    thumbnailMetadata.Key,
                    thumbnailMetadata.IV,
                    thumbnailMetadata.Tag);

                // Ownership of this stream passes to the caller.
                MemoryStream memoryStream = new();
                // The decrypted bytes are fully buffered here because the download and decryptor
                // streams are disposed when this method returns.
                await cryptoStream.CopyToAsync(memoryStream, cancellationToken);

                // Rewound so the caller's decoder starts at the first byte.
                memoryStream.Seek(0, SeekOrigin.Begin);

                return memoryStream;
            }
            catch (Exception ex)
            {
                // Every exception, cancellation included, is reported and turned into Stream.Null
                // rather than rethrown.
                _exceptionHandler.HandleAsError(ex, $"Failed to download thumbnail {thumbnailMetadata.Url}", true);
                return Stream.Null;
            }
        }
    }
}
